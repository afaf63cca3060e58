/*
 * Shows how many times each neuron of a two-dimensional map won, as a 3D bar chart drawn with
 * Direct3D onto a panel. CalculateDisplay counts winners per neuron and builds label positions;
 * Update lazily creates the bar mesh, the grid lines and the label resources on the current
 * device. DrawDisplay then sets the camera and draws bars, grid and optional labels. The histogram
 * and the label table are handed between these calls through lock-guarded properties. Showing the
 * form creates the device and hiding it disposes every device resource, so Update must run again
 * after the form becomes visible.
 */
using System;
using System.Collections;

using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Threading;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.Gui;
using Sombrero.PlugIn.DataAccess;

namespace Sombrero.DefaultPlugIn.Gui
{
	/// <summary>
	/// HitHistogram projects a histogram, which is used to identify
	/// overloaded or underloaded neurons, onto the 3rd dimension
	/// of the map space, which is defined by the grid (x,y).
	/// It relates the index of a neuron to its winner count.
	/// </summary>
	public class HitHistogram : VisualizationBase
	{
		private static readonly string NAME = "Gewinnhistogramm";
		private static readonly string ID   = "7305a5d3-a250-4505-9366-b0fb468fceac";

		private Device device;
		private Mesh box;
		private Matrix world;

		private MeshCreator meshCreator;

		private VertexBuffer lines; 

		/// <summary>
		/// width and height are the map's grid size, taken from the topology the first time Update
		/// runs after a Reset; lineCount is the number of line primitives drawn from the lines
		/// buffer.
		/// </summary>
		private int lineCount, width, height;
		private Color backColor;

		/// <summary>
		/// Hit count per neuron index, with one extra slot at the end holding the largest count;
		/// null until CalculateDisplay runs and again after Reset.
		/// </summary>
		private int[] histo;
		/// <summary>
		/// Guards histo, which CalculateDisplay writes and RenderBoxes reads through the Histogram
		/// property.
		/// </summary>
		private ReaderWriterLock histoLock;

		private System.Windows.Forms.CheckBox btnBlackWhite;
		private System.Windows.Forms.Button btnScreenShot;
		private System.Windows.Forms.SaveFileDialog dlgScreenShot;
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCenter;
		private System.Windows.Forms.CheckBox btnLabels;
		private System.Windows.Forms.Panel pnlDisplay;

		/// <summary>
		/// Construct a HitHistogram instance using a given application context.
		/// </summary>
		/// <param name="context">
		/// A reference to the application context.
		/// </param>
		public HitHistogram(IApplicationContext context) : base(context)
		{
			device = null;
			box = null;
			world = Matrix.Identity;
			meshCreator = MeshCreator.Instance;
			backColor = Color.White;

			lines       = null;
			lineCount   = 0;

			width       = 0; 
			height      = 0;

			histo       = null;
			histoLock   = new ReaderWriterLock();
			
			// InitNavigation runs before InitializeComponent and only sets fields and the camera,
			// so it must not touch any control.
			InitNavigation();
			
			InitializeComponent();
			this.Text = Name;
		}

		/// <summary>
		/// Determines if this visualization supports the given kind of data.
		/// </summary>
		/// <returns>
		/// True if the data is supported and false if it is not.
		/// </returns>
		public override bool IsSupported(IVisualizationInfo info)
		{
			// ...take a missing info as supported.
			if(info == null)
				return true;

			// ...otherwise only one or two dimensions are supported.
			return (info.NumDimensions > 0 && info.NumDimensions < 3);
		}

		/// <summary>
		/// Updates the visualization.
		/// </summary>
		/// <param name="snapShot">The new snap shot</param>
		public override void Update(ISnapShot snapShot)
		{
			// Both resources stay null after Reset or a hidden form, so Update recreates them on
			// the current device; the two colours match the colour mode of btnBlackWhite when it
			// is unchecked.
			if(box == null)
				box = meshCreator.CreateBox(device, unchecked((int)0xFF00FF7F), unchecked((int)0xFF007F00));

			
			if(lines == null)
			{
				// Dimensions are read only while lines is null, so a change of map size takes
				// effect only after a Reset.
				width     = snapShot.Som.Topology.Dimensions[0];
				height    = snapShot.Som.Topology.Dimensions[1];

				int color = Color.Gray.ToArgb();
				lines     = meshCreator.CreateLineList(device, width, height, color);
				// For a 10 by 8 map this gives 20, the count later passed to DrawPrimitives.
				lineCount = width + height + 2;
			}

			// Creates the label sprite, font and point texture on first use.
			UpdateNavigation(snapShot);

			base.Update (snapShot);
		}

		/// <summary>
		/// Draws the display.
		/// </summary>
		public override void DrawDisplay()
		{
			// The device exists only while the form is visible.
			if(device == null)
				return;
			
			try
			{
				// Clear back buffer.
				device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);
			
				// Draw scene.
				device.BeginScene();
				
				// Sets the view and projection, and also the combined matrix that RenderLabels
				// uses to place labels.
				SetupTransformMatrices();
				RenderBoxes();

				if(showLabels)
					RenderLabels();

				device.EndScene();
				
				// Show rendering on display.
				device.Present();
			}
			catch(Exception ex)
			{
				// Errors are logged and not rethrown, so a failed frame leaves the panel as it
				// was.
				Context.ErrorLog.WriteLine("An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}",
					ex.Message, ex.StackTrace);
			}
		}

		/// <summary>
		/// Calculate the data to display.
		/// </summary>
		public override void CalculateDisplay(ISnapShot snapShot)
		{
			ISom som = snapShot.Som;
			// One slot per neuron plus a last slot for the maximum, which RenderBoxes reads back
			// as the bar scale.
			int[] h  = new int[som.NumNeurons + 1];

			int maxValue = 0, neuron;

			// Create the histogram.
			for(int i = 0; i < som.Winners.Count; ++i)
			{
				neuron         = som.Winners[i].Neuron;
				// Each entry in Winners adds one hit to its neuron, so a neuron listed three times
				// gets 3.
				h[neuron] += 1;
				
				if(h[neuron] > maxValue)
					maxValue = h[neuron];
			}

			// Store the maximum value inside the last entry of h.
			h[som.NumNeurons] = maxValue;

			Histogram = h;
			Hashtable list = new Hashtable();

			// Same layout as RenderBoxes: the map spans 20 units in x starting at -10, and rows
			// run toward negative z from an offset of height/width*10. Example with width 10,
			// height 10, index 23, value 2 and maximum 4: valX 3, valZ -2, lineLength 2, giving
			// position (-4, 2.5, 6).
			float lineLength = 20.0f / width;
			Vector4 offset   = new Vector4(-10.0f,
										    0.0f, 
										    ((float)height / (float)width) * 10, 0);
			
			for(int i = 0; i < som.Winners.Count; ++i)
			{
				int index  = som.Winners[i].Neuron;

				int value  = h[index];
				float valX = index % width;
				float valY = (5.0f / maxValue) * value;
				// Integer division gives the row, negated because rows are laid out toward
				// negative z.
				float valZ = -index / width; 

				Vector4 position;

				// W is 1 so that the translation part of the view and projection matrices applies;
				// the offset has W 0 and leaves it unchanged.
				position = new Vector4(valX * lineLength, valY, valZ * lineLength, 1) + offset; 

				String label;

				// The key holds the neuron index so neurons with equal counts get separate
				// entries; repeated winners of one neuron just overwrite the same key.
				label = index + ":" + value;

				list[label] = position;
			}

			LabelList = list;
		}

		/// <summary>
		/// Reset the visualization
		/// </summary>
		public override void Reset()
		{
			// Make sure to delete all meshes, 
			// so you can change the visualization properly again
			if(box != null)
			{
				box.Dispose();
				box = null;
			}

			if(lines != null)
			{
				lines.Dispose();
				lines = null;
			}

			// labels, labelFont and texPoint are created together in UpdateNavigation, so checking
			// labels alone covers all three.
			if(labels != null)
			{
				labels.Dispose();
				labels = null;
				labelFont.Dispose();
				labelFont = null;

				texPoint.Dispose();
				texPoint = null;
			}

			// Clearing the histogram makes RenderBoxes skip the bars until CalculateDisplay runs
			// again.
			Histogram = null;
			base.Reset();
		}


		/// <summary>
		/// Gets the name of the visualization.
		/// </summary>
		public override string Name
		{
			get
			{
				return NAME;
			}
		}

		/// <summary>
		/// Gets the unique string of the visualization.
		/// </summary>
		public override string Id
		{
			get
			{
				return ID;
			}
		}


		/// <summary>
		/// Initializes the device of this visualization
		/// </summary>
		private void HitHistogram_VisibleChanged(object sender, System.EventArgs e)
		{
			// Is this instance visible now?
			if (this.Visible)
				InitRenderDevice();
			else
			{
				// Reset the visualization.
				Reset();

				// Reset has already disposed the meshes and label resources built on this device
				// before the device itself is disposed.
				if(device != null)
				{
					device.Dispose();
					device = null;
				}
			}
		}

		/// <summary>
		/// Setup the device when it has been reset
		/// </summary>
		private void device_DeviceReset(object sender, System.EventArgs e)
		{
			// Applied to the device that raised the event; InitRenderDevice also calls it once
			// directly so the states hold before the first reset.
			Device device = (Device)sender;
			device.RenderState.FillMode      = FillMode.Solid;
			device.RenderState.CullMode      = Cull.CounterClockwise;
			device.RenderState.Lighting      = false;
			device.RenderState.ZBufferEnable = true;
		}


		/// <summary>
		/// Thread safe accessor methods for the histogram.
		/// </summary>
		private int[] Histogram
		{
			get
			{
				int[] h = null;

				try
				{
					// Waits at most 100 ms; on timeout ApplicationException is thrown, the lock is
					// not held, and the getter returns null, which RenderBoxes treats as nothing
					// to draw.
					histoLock.AcquireReaderLock(100);

					try
					{
						h = histo;
					}
					finally
					{
						histoLock.ReleaseReaderLock();
					}
				}
				catch(ApplicationException ex)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to read from WinnerHistogram.histo."+
						"\r\nMessage: {0}"+
						"\r\nTrace: {1}",
						ex.Message, ex.StackTrace);

				}

				return h;
			}
			set
			{
				try
				{
					// On timeout the new array is dropped and readers keep the previous one.
					histoLock.AcquireWriterLock(100);

					try
					{
						histo = value;
					}
					finally
					{
						histoLock.ReleaseWriterLock();
					}
				}
				catch(ApplicationException ex)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to write to WinnerHistogram.histo."+
						"\r\nMessage: {0}"+
						"\r\nTrace: {1}",
						ex.Message, ex.StackTrace);				
				}
			}
		}

		/// <summary>
		/// Initialize the rendering device
		/// </summary>
		private void InitRenderDevice()
		{
			PresentParameters p = new PresentParameters();
			p.Windowed                   = true;
			p.SwapEffect                 = SwapEffect.Discard;
			// A 16-bit depth buffer is required, since the device reset handler enables
			// z-buffering.
			p.AutoDepthStencilFormat     = DepthFormat.D16;
			p.EnableAutoDepthStencil     = true;

			// The context may return null, in which case nothing is drawn until the form is shown
			// again.
			device = Context.CreateDevice(pnlDisplay, p);

			if(device == null)
				return;
	
			device.DeviceReset += new System.EventHandler(device_DeviceReset);
			device_DeviceReset(device, new EventArgs());
		}

		private void RenderBoxes()
		{
			int[] h = Histogram;
			// length is one grid cell in world units: 20 / width, for example 2 for a 10-wide map.
			float length     = 20.0f / width;
			Vector3 offset   = new Vector3(-10.0f,
											0.0f,
											((float)height / (float)width) * 10);

			if(box != null && h != null)
			{
				// A gap of 4/width is taken off each bar's footprint; with width 10 a bar is 1.6
				// of a 2-unit cell wide.
				float distance         = 4.0f / width;
				int maximum            = h[h.Length - 1];

				for(int y = 0; y < height; ++y)
				{
					for(int x = 0; x < width; ++x)
					{
						// Row-major index, the same one CalculateDisplay maps back with % and /.
						int index = y * width + x;

						int value = h[index];
						// Zero bars are skipped, which also means a maximum of 0 (no winners)
						// never reaches the division in the scale.
						if(value != 0)
						{
							// Heights are scaled so the fullest neuron reaches 5 units; with
							// maximum 4 a count of 2 is 2.5 high.
							Matrix scale = Matrix.Scaling(length - distance, value * (5.0f / maximum), length - distance);
							Matrix trans = Matrix.Translation(new Vector3(x * length, 0, -y * length) + offset);

							device.Transform.World = scale * trans;
							box.DrawSubset(0);
						}
					}
				}
			}

			if(lines != null)
			{
				try
				{
					// The line buffer is scaled by the cell length only and not offset, so its
					// vertex data supplies the grid's position.
					Matrix scale = Matrix.Scaling(length, 1.0f, length);

					device.Transform.World = scale;
					device.SetStreamSource(0, lines, 0);
					device.VertexFormat    = CustomVertex.PositionColored.Format;

					// Grid drawing errors are logged here so bars already drawn in this frame are
					// still presented.
					device.DrawPrimitives(PrimitiveType.LineList, 0, lineCount);
				}
				catch(Exception ex)
				{
					Context.ErrorLog.WriteLine("Error while drawing primitives!\r\nMessage: {0}\r\nTrace: {1}", 
						ex.Message, ex.StackTrace);
				}
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlDisplay = new System.Windows.Forms.Panel();
			this.btnBlackWhite = new System.Windows.Forms.CheckBox();
			this.btnScreenShot = new System.Windows.Forms.Button();
			this.dlgScreenShot = new System.Windows.Forms.SaveFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnCenter = new System.Windows.Forms.Button();
			this.btnLabels = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// pnlDisplay
			// 
			this.pnlDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlDisplay.BackColor = System.Drawing.Color.White;
			this.pnlDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlDisplay.Location = new System.Drawing.Point(8, 8);
			this.pnlDisplay.Name = "pnlDisplay";
			this.pnlDisplay.Size = new System.Drawing.Size(256, 256);
			this.pnlDisplay.TabIndex = 0;
			this.pnlDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlDisplay_Paint);
			this.pnlDisplay.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseWheel);
			this.pnlDisplay.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseDown);
			this.pnlDisplay.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseMove);
			this.pnlDisplay.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseUp);
			// 
			// btnBlackWhite
			// 
			this.btnBlackWhite.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnBlackWhite.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnBlackWhite.Location = new System.Drawing.Point(270, 8);
			this.btnBlackWhite.Name = "btnBlackWhite";
			this.btnBlackWhite.Size = new System.Drawing.Size(50, 20);
			this.btnBlackWhite.TabIndex = 4;
			this.btnBlackWhite.Text = "SW";
			this.btnBlackWhite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.btnBlackWhite, "Umschalten zwischen Schwarzweiß und Farbe");
			this.btnBlackWhite.UseVisualStyleBackColor = true;
			this.btnBlackWhite.CheckedChanged += new System.EventHandler(this.btnBlackWhite_CheckedChanged);
			// 
			// btnScreenShot
			// 
			this.btnScreenShot.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnScreenShot.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnScreenShot.Location = new System.Drawing.Point(270, 244);
			this.btnScreenShot.Name = "btnScreenShot";
			this.btnScreenShot.Size = new System.Drawing.Size(50, 20);
			this.btnScreenShot.TabIndex = 5;
			this.btnScreenShot.Text = "Foto...";
			this.toolTip.SetToolTip(this.btnScreenShot, "Ein Bilschirmfoto abspeichern");
			this.btnScreenShot.UseVisualStyleBackColor = true;
			this.btnScreenShot.Click += new System.EventHandler(this.btnScreenShot_Click);
			// 
			// dlgScreenShot
			// 
			this.dlgScreenShot.FileName = "HitHistogram.jpg";
			this.dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
			this.dlgScreenShot.Title = "Bildschirmfoto speichern...";
			// 
			// btnCenter
			// 
			this.btnCenter.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCenter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCenter.Location = new System.Drawing.Point(270, 218);
			this.btnCenter.Name = "btnCenter";
			this.btnCenter.Size = new System.Drawing.Size(50, 20);
			this.btnCenter.TabIndex = 7;
			this.btnCenter.Text = "Zentr.";
			this.toolTip.SetToolTip(this.btnCenter, "Die Ansicht über der Karte zentrieren");
			this.btnCenter.UseVisualStyleBackColor = true;
			this.btnCenter.Click += new System.EventHandler(this.btnCenter_Click);
			// 
			// btnLabels
			// 
			this.btnLabels.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnLabels.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnLabels.Location = new System.Drawing.Point(270, 34);
			this.btnLabels.Name = "btnLabels";
			this.btnLabels.Size = new System.Drawing.Size(50, 20);
			this.btnLabels.TabIndex = 8;
			this.btnLabels.Text = "Labels";
			this.btnLabels.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.btnLabels, "Beschriftungen der Karte anzeigen oder ausblenden");
			this.btnLabels.UseVisualStyleBackColor = true;
			this.btnLabels.CheckedChanged += new System.EventHandler(this.btnLabels_CheckedChanged);
			// 
			// HitHistogram
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 270);
			this.Controls.Add(this.btnLabels);
			this.Controls.Add(this.btnCenter);
			this.Controls.Add(this.btnScreenShot);
			this.Controls.Add(this.btnBlackWhite);
			this.Controls.Add(this.pnlDisplay);
			this.VisibleChanged += new System.EventHandler(this.HitHistogram_VisibleChanged);
			this.ResumeLayout(false);

		}

		private bool showLabels;


		#region Navigation

		// Navigation
		private System.Windows.Forms.Cursor rotateCursor;
		/// <summary>
		/// camX and camY are the camera's right and up axes, kept perpendicular to the view
		/// direction by NormalizeCamera.
		/// </summary>
		private Vector3 camPos, camTarget, camX, camY;
		private Point mousePos;
		private bool rotating, moving;

		private void InitNavigation()
		{
			mousePos    = Point.Empty;
			rotating    = false;
			moving      = false;

			showLabels = false;
			
			// The label table starts empty rather than null so RenderLabels can enumerate it
			// before the first CalculateDisplay.
			labelList     = new Hashtable();
			labelListLock = new ReaderWriterLock();

			snapShot      = null;
			
			try
			{
				// The cursor path is relative to the working directory; without the file, rotation
				// keeps the default cursor.
				rotateCursor = new Cursor("resources\\Rotate.cur");
			}
			catch(Exception ex)
			{
				Context.ErrorLog.WriteLine("An external cursor could not be loaded. Trace: {0}", ex.StackTrace);
				rotateCursor = null;
			}

			CenterView();
		}

		private void UpdateNavigation(ISnapShot snapShot)
		{
			// Label resources are created only once per device, and Reset sets labels back to null
			// so they are rebuilt for a new device.
			if(labels == null)
			{
				labels    = new Sprite(device);
				labelFont = meshCreator.GetLabelFont(device);
				texPoint  = meshCreator.CreatePointTexture(device);
			}
			
			this.snapShot = snapShot;
		}

		private void SetupTransformMatrices()
		{
			// Calculate aspect ratio.
			float w = pnlDisplay.Width;
			float h = pnlDisplay.Height;
			// Guards against a zero-sized panel, for example while the form is minimised, by
			// falling back to a ratio of 1.
			float aspectRatio = w == 0.0f || h == 0.0f ? 1.0f : w / h;

			// Setup matrices.
			Matrix view = Matrix.LookAtLH(camPos, camTarget, camY);
			// A 45 degree field of view with near plane 1 and far plane 100; geometry beyond 100
			// units from the camera is clipped.
			Matrix proj = Matrix.PerspectiveFovLH(Geometry.PI / 4.0f, aspectRatio, 1.0f, 100.0f);
			
			device.Transform.World      = Matrix.Identity;
			device.Transform.View       = view;
			device.Transform.Projection = proj;

			// Set label matrix.
			matrix = view * proj;
		}

		private void NormalizeCamera()
		{
			Vector3 viewDir = camTarget - camPos;
			// Rebuilds the up axis from the right axis and the view direction, then the right axis
			// from those, so both stay perpendicular and unit length after rotations.
			camY = Vector3.Cross(camX, viewDir);
			camY *= -1.0f / camY.Length();
			
			camX = Vector3.Cross(camY, viewDir);
			camX *= 1.0f / camX.Length();
		}

		private void RenderLabels()
		{
			if(labels == null)
				return;

			labels.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortTexture);

			Hashtable list = LabelList;

			foreach(DictionaryEntry entry in list)
			{
				String name    = (String)entry.Key;
				Vector4 coords = (Vector4)entry.Value;

				// The key is "index:count", so only the count is shown as the label text.
				name = name.Split(':')[1];

				// world is left at the identity, so this leaves coordinates unchanged.
				coords = Multiply(coords, world);

				Point pos = TransformCoords(coords);

				// An empty point means the label lies behind the camera; a label projected exactly
				// onto pixel (0,0) is skipped as well.
				if(!pos.IsEmpty)
					DrawLabel(name, pos);
			}

			labels.End();
		}
	

		/// <summary>
		/// Draws a label at the specified texture coordinates.
		/// </summary>
		private void DrawLabel(String text, Point pos)
		{
			// Draw glyph.
			labels.Draw2D(texPoint, Point.Empty, 0.0f, new PointF(pos.X - 2, pos.Y - 2), Color.White);
			
			// Draw font glow.
			Color frontColor = meshCreator.FrontColor;
			Color glowColor = meshCreator.BackColor;

			Rectangle rect  = labelFont.MeasureString(labels, text, DrawTextFormat.NoClip, frontColor);
			
			// top shadow
			rect.Location = new Point(pos.X + 7, pos.Y - 6);
			// Four copies in the glow colour, shifted one pixel up, left, right and down around
			// the text position, form an outline before the text is drawn on top.
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, glowColor);

			// left shadow
			rect.Location = new Point(pos.X + 6, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, glowColor);

			// right shadow
			rect.Location = new Point(pos.X + 8, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, glowColor);

			// bottom shadow
			rect.Location = new Point(pos.X + 7, pos.Y - 4);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, glowColor);

			// Draw text.
			rect.Location = new Point(pos.X + 7, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, frontColor);
		}

		private void CenterView()
		{
			// Camera 23 units above the origin looking straight down, with +z as screen up, so row
			// 0 (largest z) appears at the top.
			camPos    = new Vector3(0, 23.0f, 0);
			camTarget = new Vector3(0, 0.00f, 0);

			camX      = new Vector3(1.0f, 0.0f, 0.0f);
			camY      = new Vector3(0.0f, 0.0f, 1.0f);
		}
	
		private Point TransformCoords(Vector4 vec)
		{
			Vector4 p = Multiply(vec, matrix);
			// Points with clip-space z at or below zero are not projected, which avoids dividing
			// by a W near or below zero.
			if(p.Z <= 0) return Point.Empty;

			// Project vector.
			float nX = (p.X / p.W + 1.0f) / 2;
			// Maps normalised x and y from -1..1 to 0..1 and flips y for screen coordinates; for
			// example p.X/p.W = 0.5 gives nX 0.75, pixel 192 on a 256-wide panel.
			float nY = (1.0f - p.Y / p.W) / 2;

			// Scale to the panel's pixels.
			int width  = pnlDisplay.Width;
			int height = pnlDisplay.Height;

			Point point = new Point();
			point.X = (int)System.Math.Round(width * nX);
			point.Y = (int)System.Math.Round(height * nY);

			return point;
		}

		private Vector4 Multiply(Vector4 vec, Matrix mat)
		{
			Vector4 res = new Vector4();
			// Multiplies the row vector by the matrix, the convention of the DirectX matrices used
			// here.
			res.X = (vec.X * mat.M11) + (vec.Y * mat.M21) + (vec.Z * mat.M31) + (vec.W * mat.M41);
			res.Y = (vec.X * mat.M12) + (vec.Y * mat.M22) + (vec.Z * mat.M32) + (vec.W * mat.M42);
			res.Z = (vec.X * mat.M13) + (vec.Y * mat.M23) + (vec.Z * mat.M33) + (vec.W * mat.M43);
			res.W = (vec.X * mat.M14) + (vec.Y * mat.M24) + (vec.Z * mat.M34) + (vec.W * mat.M44);

			return res;
		}

		private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawDisplay();
		}

		private void pnlDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			switch(e.Button)
			{
			case MouseButtons.Left:
				moving    = true;
				mousePos  = new Point(e.X, e.Y);
				break;
			case MouseButtons.Right:
				rotating  = true;
				mousePos  = new Point(e.X, e.Y);

				if(rotateCursor != null)
					pnlDisplay.Cursor = rotateCursor;
				
				break;
			default:
				moving    = false;
				rotating  = false;
				break;
			}

			// Focusing the panel lets it receive mouse wheel events.
			pnlDisplay.Focus();
			DrawDisplay();
		}

		private void pnlDisplay_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Vector3 viewDir = camTarget - camPos;
			Vector3 normDir = Vector3.Normalize(viewDir);

			if(e.Delta < 0)
				normDir = -normDir;

			// Each wheel notch moves the camera one unit along the view direction, toward the
			// target for positive deltas.
			camPos += normDir;
		
			// Prevent flipping.
			if(Vector3.Subtract(camTarget, camPos).LengthSq() < 9.0f)
				camPos = camTarget - 3.0f * Vector3.Normalize(viewDir);

			DrawDisplay();
		}

		private void pnlDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!moving && !rotating)
				return;

			switch(e.Button)
			{
			case MouseButtons.Left:
				moving = false;
				break;
			case MouseButtons.Right:
				rotating = false;
				pnlDisplay.Cursor = Cursors.Default;
				break;
			}

			DrawDisplay();
		}

		private void pnlDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(!moving && !rotating)
				return;

			float x = e.X - mousePos.X;
			float y = e.Y - mousePos.Y;

			mousePos = new Point(e.X, e.Y);

			if(moving)
			{
				// Drag distances become fractions of the panel, so dragging across the full panel
				// width pans by the current distance to the target.
				x /= pnlDisplay.Width;
				y /= pnlDisplay.Height;

				Vector3 viewDir = camTarget - camPos;
				float dist  = viewDir.Length(); 
				
				// Calculate the x and y axis of the view space.
				Vector3 dx  =  dist * camX;
				Vector3 dy  = -dist * camY;

				// Pan camera.
				camPos    = camPos    - x * dx - y * dy;
				camTarget = camTarget - x * dx - y * dy;
			}

			if(rotating)
			{
				// Dragging across the full panel width or height rotates by pi radians.
				float ax = (float)(Math.PI * x / (double)pnlDisplay.Width);
				float ay = (float)(Math.PI * y / (double)pnlDisplay.Height);

				Vector3 viewDir = camTarget - camPos;

				Matrix matRotX = Matrix.RotationAxis(camX, ay);
				Matrix matRotY = Matrix.RotationAxis(camY, ax);
				
				viewDir.TransformCoordinate(matRotY);
				viewDir.TransformCoordinate(matRotX);

				camX.TransformCoordinate(matRotY);
				camY.TransformCoordinate(matRotX);

				// The target stays fixed and the camera orbits around it.
				camPos = camTarget - viewDir;

				NormalizeCamera();
			}

			DrawDisplay();
		}
		#endregion

		#region Labels

		private Hashtable LabelList
		{
			get
			{
				Hashtable list = null;

				try
				{
					// Same 100 ms timeout rule as the Histogram property: on timeout the getter
					// returns null and the setter keeps the old table.
					labelListLock.AcquireReaderLock(100);

					try
					{
						list = labelList;
					}
					finally
					{
						labelListLock.ReleaseReaderLock();
					}
				}
				catch(ApplicationException ex)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to read from MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}", ex.Message, ex.StackTrace);
				}

				return list;
			}
			set
			{
				try
				{
					labelListLock.AcquireWriterLock(100);

					try
					{
						labelList = value;
					}
					finally
					{
						labelListLock.ReleaseWriterLock();
					}
				}
				catch(ApplicationException ex)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to write to MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}", ex.Message, ex.StackTrace);
				}
			}
		}
		#endregion

		#region Screenshot

		private void btnScreenShot_Click(object sender, System.EventArgs e)
		{
			if (dlgScreenShot.ShowDialog() != DialogResult.OK)
				return;

			ImageFileFormat fileFormat = ImageFileFormat.Jpg;
			// FilterIndex is 1-based and follows the order of the dialog's filter string; any
			// other value keeps JPEG.
			switch(dlgScreenShot.FilterIndex)
			{
				case 1: fileFormat = ImageFileFormat.Jpg; break;
				case 2: fileFormat = ImageFileFormat.Png; break;
				case 3: fileFormat = ImageFileFormat.Bmp; break;
			}

			// Saves the back buffer, which holds the last frame drawn.
			Surface surface = device.GetBackBuffer(0, 0, BackBufferType.Mono);
			try { SurfaceLoader.Save(dlgScreenShot.FileName , fileFormat, surface); } finally { surface.Dispose(); }
		}
		#endregion

		#region Rendering
		private Matrix matrix;
		
		private Sprite labels;
		private Texture texPoint;
		private Microsoft.DirectX.Direct3D.Font labelFont;
		
		private ISnapShot snapShot;

		private Hashtable labelList;
		private ReaderWriterLock labelListLock;
		#endregion

		private void btnBlackWhite_CheckedChanged(object sender, System.EventArgs e)
		{
			
			// Checked selects grey shades; unchecked restores the same green colours Update uses
			// for a new box.
			int topColor    = (btnBlackWhite.Checked) ? unchecked((int) 0xFFC0C0C0) : unchecked((int) 0xFF00FF7F);
			int bottomColor = (btnBlackWhite.Checked) ? unchecked((int) 0xFF202020) : unchecked((int) 0xFF007F00);

			if(box != null)
				box.Dispose();
			box = meshCreator.CreateBox(device, topColor, bottomColor);
			
			DrawDisplay();
		}

		private void btnLabels_CheckedChanged(object sender, System.EventArgs e)
		{
			showLabels = btnLabels.Checked;
			DrawDisplay();
		}

		private void btnCenter_Click(object sender, System.EventArgs e)
		{
			CenterView();
			DrawDisplay();
		}
	}
}
