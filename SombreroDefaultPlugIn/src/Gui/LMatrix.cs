/*
 * Renders a self-organizing map's neuron grid as a Direct3D mesh, coloured and in 3D mode raised
 * by each neuron's weight-vector distance from the zero vector, with the names of winning rows
 * drawn as labels. Update builds the mesh once from the topology and stores the snapshot.
 * CalculateDisplay then writes each vertex's position and colour and swaps in a fresh label table.
 * DrawDisplay sets the camera matrices, draws the mesh once per tile translation and projects the
 * labels to pixels. The device exists only while the control is visible; hiding it disposes the
 * device and calls Reset, which drops the mesh, sprites and snapshot, so the next Update rebuilds
 * them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Sombrero.PlugIn;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.Gui;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace Sombrero.DefaultPlugIn.Gui
{
	/// <summary>
	/// Visualization for viewing the L-matrix.
	/// </summary>
	public class LMatrix : VisualizationBase
	{
		#region Delegates
		
		/// <summary>
		/// UpdateBtnMultiple uses this delegate to marshal itself onto the GUI thread through
		/// Invoke.
		/// </summary>
		private delegate void UpdateControls();
	
		#endregion
		
		
		#region Constants
		
		private static readonly string NAME = "L-Matrix";
		private static readonly string ID = "35e02d96-830c-417f-a2e1-5f41f3b98f3f";
	
		#endregion
		
		
		#region Attributes
		
		private Device device;
		
		/// <summary>
		/// Created once in Update and reused; CalculateDisplay only overwrites its vertex buffer.
		/// </summary>
		private Mesh mesh;
		/// <summary>
		/// This is the mesh extent in scene units, including one extra cell per axis; RenderMesh
		/// uses it to place the tiles.
		/// </summary>
		private SizeF meshSize;
		/// <summary>
		/// These tile translations are cached. Setting this to null makes RenderMesh rebuild them
		/// for the current cyclic flags and multiple-view setting.
		/// </summary>
		private Matrix[] meshWorld;
		/// <summary>
		/// This is a copy of the topology's flags taken when the mesh is built, so later changes to
		/// the topology's array do not affect it.
		/// </summary>
		private bool[] isCyclic;
		private Size mapSize;
		private MeshCreator meshCreator;
		private Color backColor;
		private ColorScale colorScale;

		private CheckBox btnBlackWhite;
		private Button btnScreenShot;
		private SaveFileDialog dlgScreenShot;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		private CheckBox btn3D;
		private Button btnCenter;
		private CheckBox btnLabels;
		private Panel pnlDisplay;
		private CheckBox btnMultiple;
		
		// panning and rotating
		private Cursor rotateCursor;
		private Vector3 camPos;
		private Vector3 camTarget;
		private Vector3 camX;
		private Vector3 camY;
		private Point mousePos;
		private bool rotating;
		private bool moving;
		private bool is3D;
		private bool drawMultiple;
		private bool showLabels;
		/// <summary>
		/// This is the view times projection matrix from the last SetupTransformMatrices call,
		/// which TransformCoords uses to place labels.
		/// </summary>
		private Matrix matrix;
		
		// labels
		private Sprite labels;
		private Font labelFont;
		private Texture texPoint;
		private ISnapShot snapShot;
		/// <summary>
		/// This maps label text to the homogeneous vertex position of its winning neuron. It is
		/// replaced as a whole under labelListLock, never edited in place.
		/// </summary>
		private Hashtable labelList;
		private ReaderWriterLock labelListLock;
		
		#endregion
		
		
		
		/// <summary>
		/// Setup the form and initialize all relevant components.
		/// </summary>
		public LMatrix(IApplicationContext context) : base(context)
		{
			device = null;
			mesh = null;
			meshWorld = null;
			meshCreator = MeshCreator.Instance;
			backColor = Color.White;
			colorScale = ColorScale.BlueGreenYellowOrangeRed;
			
			InitNavigation();
					
			InitializeComponent();
			
			Text = NAME;
		}



		/// <summary>
		/// Determines whether this visualization can visualize the given
		/// SOM Topology.
		/// </summary>
		/// <param name="info">The topology info to visualize.</param>
		/// <returns>True if the visualization supports the given SOM Topology, false otherwise.</returns>
		public override bool IsSupported(IVisualizationInfo info)
		{
			// A null info is accepted. Requiring at least 2 neurons per axis keeps the
			// mapSize.Width - 1 and Height - 1 divisors in Update non-zero.
			if (info == null) return true;
			return info.NumDimensions == 2 && info.Dimensions[0] >= 2 && info.Dimensions[1] >= 2;
		}



		/// <summary>
		/// Updates the view.
		/// </summary>
		/// <param name="snapShot">The snapshot for this update.</param>
		/// <see cref="VisualizationBase.Update"/>
		public override void Update(ISnapShot snapShot)
		{
			// Button handlers pass the stored snapshot, which is null before the first update and
			// after Reset, so they do nothing then.
			if (snapShot == null) return;
				
			// update topology mesh	
			if (mesh == null)
			{
				// store some topology information
				ITopology topology = snapShot.Som.Topology;
				isCyclic = (bool[]) topology.IsCyclic.Clone();
				mapSize = new Size(topology.Dimensions[0], topology.Dimensions[1]);
				
				// calculate visualization scale factor
				UpdateBtnMultiple();
				// Scene units are chosen so the map is about 20 units wide whatever its neuron
				// count. Example: width 40 gives 0.5 units per grid step.
				float scale = 20.0f / mapSize.Width;
				
				// calculate mesh size
				double[] left = topology.GetLocation(0);
				// Index width - 1 is the last neuron of the first row and NumNeurons - 1 is the
				// last neuron overall, so x and y spans are measured between opposite corners.
				double[] bottom = topology.GetLocation(topology.Dimensions[0]-1);
				double[] top = topology.GetLocation(topology.NumNeurons-1);
				float width = (float) (bottom[0] - left[0]);
				float height = (float) (top[1] - bottom[1]);
				// The span between centres covers width - 1 steps, so one average step is added to
				// get the full extent. Example: a span of 39 over 40 columns becomes 39 + 39 / 39
				// = 40.
				width = width + width / (mapSize.Width - 1);
				height = height + height / (mapSize.Height - 1);
				meshSize = new SizeF(scale * width, scale * height);
				
				// create mesh
				mesh = meshCreator.CreateMatrixMesh(device, topology);
			}
			
			// update navigation
			UpdateNavigation(snapShot);
			
			// redraw display
			base.Update(snapShot);
		}
		
		
		
		/// <summary>
		/// Draws the visualization.
		/// </summary>
		public override void DrawDisplay()
		{
			if (device == null) return;
			
			try
			{
				// The depth buffer is cleared to 1.0, the far value, so every drawn fragment
				// passes the depth test.
				device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);
				device.BeginScene();
			
				// Transformations for mesh and labels
				SetupTransformMatrices();
				
				// Draw the mesh
				if (mesh != null) RenderMesh();
			
				// Draw the labels
				if (showLabels) RenderLabels();
			
				// End Drawing
				device.EndScene();
				device.Present();
			}
			catch (Exception e)
			{
				// Drawing errors are logged and swallowed, so a failed frame leaves the panel
				// unchanged instead of breaking the paint or mouse handler.
				Context.ErrorLog.WriteLine("An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
			}
		}
		
		
		
		/// <summary>
		/// Calculates the visualization for a <see cref="ISnapShot" />.
		/// </summary>
		/// <param name="snapShot">The <see cref="ISnapShot" /> to visualize.</param>
		public override void CalculateDisplay(ISnapShot snapShot)
		{
			if (mesh == null) return;
			
			ISom som = snapShot.Som;
			ITopology topology = som.Topology;
			int numNeurons = som.NumNeurons;
			
			int[] indexList = new int[som.Winners.Count];
			for (int i=0; i < indexList.Length; i++) indexList[i] = som.Winners[i].Neuron;
			
			// Calculate the height of every neuron in the mesh corresponding to the L-Matrix
			float minimum, maximum;
			// Minimum and maximum come back with the values so they can be stretched to the 0 to 1
			// colour range below.
			float[] values = CalcLMatrix(som, out minimum, out maximum);
			
			// Set neuron positions and color based on the L-Matrix values
			CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[numNeurons];
			float scale = 20.0f / mapSize.Width;
			float z_scale = is3D ? 2.0f : 0.0f;
			for (int i = 0; i < numNeurons; i++)
			{
				// Values are normalized to 0 to 1; example: minimum 2, maximum 6 and value 4 give
				// 0.5. If every value is equal, all get 0, which avoids dividing by zero.
				float value = minimum == maximum ? 0.0f : (values[i] - minimum) / (maximum - minimum);
				Color color = colorScale.GetColorForValue(value);
				double[] pos = topology.GetLocation(i);
				vertices[i].X =   (float) pos[0] * scale;
				// Y is negated so grid row 0 lies at the top and later rows go downward on screen.
				vertices[i].Y = - (float) pos[1] * scale;
				// In 3D mode the highest value is lifted 2 units along negative Z, toward the
				// camera at z = -22.5; in 2D mode z_scale is 0 and the map stays flat.
				vertices[i].Z = - value * z_scale;
				vertices[i].Color = color.ToArgb();
			}
			if (mesh != null) mesh.SetVertexBufferData(vertices, LockFlags.None);
			
			// calc current labels
			Hashtable labelList = new Hashtable();
			int nameColumn = snapShot.NameColumn;
			for (int i = 0; i < som.Winners.Count; i++)
			{
				int neuron = som.Winners[i].Neuron;
				Vector4 pos = new Vector4(vertices[neuron].X, vertices[neuron].Y, vertices[neuron].Z, 1.0f);
				// Winner i is paired with data-pool row i. Labels are keyed by text, so rows with
				// the same name keep only the last winner's position.
				string label = snapShot.DataPool.Rows[i][nameColumn].ToString();
				labelList[label] = pos;
			}
			// The table is fully built before this one locked write, so the render path sees
			// either the old table or the new one, never a partial one.
			LabelList = labelList;
		}
		
		
		
		/// <summary>
		/// Resets the visualization.
		/// </summary>
		/// <remarks>
		/// This method should be called, when the dimensionality and/or topology
		/// of the underlying network changes to ensure that the visualization stays valid.
		/// </remarks>
		public override void Reset()
		{
			// reset mesh
			if (mesh != null)
			{
				// Disposing the mesh and clearing meshWorld forces Update to rebuild both on the
				// next snapshot, matching a new topology.
				mesh.Dispose();
				mesh = null;
				meshWorld = null;
			}
			
			// reset labels
			if (labels != null)
			{
				// The sprite, font and point texture were created together in UpdateNavigation, so
				// one null check covers all three.
				labels.Dispose();
				labels = null;
				labelFont.Dispose();
				labelFont = null;
				texPoint.Dispose();
				texPoint = null;
			}
			
			// drop the old model's snapshot, which the button handlers would otherwise update with
			snapShot = null;
			
			base.Reset();
		}
		
		
		
		/// <summary>
		/// The accessibility output name of the visualization.
		/// </summary>
		public override string Name
		{
			get { return NAME; }
		}
		
		
		
		/// <summary>
		/// The id of the visualization.
		/// </summary>
		public override string Id
		{
			get { return ID; }
		}
		
		
		
		private void InitRenderDevice()
		{
			// prepare direct3d device
			PresentParameters param = new PresentParameters();
			param.Windowed = true;
			// The Copy swap effect keeps the back buffer contents after Present, so
			// btnScreenShot_Click can still save the last drawn frame.
			param.SwapEffect = SwapEffect.Copy;
			param.EnableAutoDepthStencil = true;
			param.AutoDepthStencilFormat = DepthFormat.D16;
			
			device = Context.CreateDevice(pnlDisplay, param);
			if (device == null) return;
			
			// Render states are lost when a Direct3D device resets, so the handler reapplies them
			// on every reset, and the direct call sets them for the first frame.
			device.DeviceReset += new EventHandler(device_DeviceReset);
			device_DeviceReset(device, new EventArgs());
		}



		/// <summary>
		/// Each neuron's value is the distance metric applied between an all-zero vector of input
		/// length and the neuron's weight vector. Minimum and maximum are tracked in the same pass.
		/// </summary>
		private float[] CalcLMatrix(ISom som, out float minimum, out float maximum)
		{
			// Collect the distances of all neurons to the origin
			float[] values = new float[som.NumNeurons];
			double minDist = double.MaxValue;
			double maxDist = 0;
			double[] v0 = new double[som.NumInputNeurons];
			ITopology topology = som.Topology;
			IDistanceMetric distance = som.Distance;
			
			for (int neuron = 0; neuron < som.NumNeurons; neuron++)
			{
				double dist = distance.GetDistance(v0, som[neuron]);
				if (dist > maxDist) maxDist = dist;
				if (dist < minDist) minDist = dist;
				values[neuron] = (float) dist;
			}

			// export
			minimum = (float) minDist;
			maximum = (float) maxDist;
			return values;
		}
		
		
		
		private void RenderMesh()
		{
			// default
			if (meshWorld == null)
			{
				// When tiled, each cyclic axis gets two copies side by side, and the whole block
				// is shifted so its centre is at the origin, like the single view.
				if (drawMultiple)
				{
					if (isCyclic[0] && isCyclic[1])
					{
						meshWorld = new Matrix[4];
						// The mesh spans x from 0 to Width and y from 0 to -Height, so these four
						// offsets cover x from -Width to Width and y from -Height to Height.
						meshWorld[0] = Matrix.Translation(-meshSize.Width,            meshSize.Height, 0);
						meshWorld[1] = Matrix.Translation(            0,              meshSize.Height, 0);
						meshWorld[2] = Matrix.Translation(-meshSize.Width,                          0, 0);
						meshWorld[3] = Matrix.Translation(            0,                          0, 0);
					}
					else if (isCyclic[0])
					{
						meshWorld = new Matrix[2];
						meshWorld[0] = Matrix.Translation(-meshSize.Width, meshSize.Height / 2, 0);
						meshWorld[1] = Matrix.Translation(             0, meshSize.Height / 2, 0);
					}
					else if (isCyclic[1])
					{
						meshWorld = new Matrix[2];
						meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height, 0);
						meshWorld[1] = Matrix.Translation(meshSize.Width / -2,               0, 0);
					}
					else
					{
						meshWorld = new Matrix[1];
						meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height / 2, 0);
					}
				}
				else
				{
					meshWorld = new Matrix[1];
					meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height / 2, 0);
				}
			}
			
			// draw mesh with different world matrices
			foreach (Matrix world in meshWorld)
			{
				// The same mesh is drawn once per world matrix; only the translation differs
				// between tiles.
				device.Transform.World = world;
				mesh.DrawSubset(0);
			}
		}
		
		
		
		private void UpdateBtnMultiple()
		{
			// make sure this runs in gui thread
			if (InvokeRequired)
			{
				// Update can run off the GUI thread, and controls may only be changed on the
				// thread that owns them.
				Invoke(new UpdateControls(UpdateBtnMultiple));
				return;
			}
		
			if (isCyclic[0] && isCyclic[1])
			{
				btnMultiple.Text = "2 x 2";
				btnMultiple.Enabled = true;
			}
			else if (isCyclic[0])
			{
				btnMultiple.Text = "2 x 1";
				btnMultiple.Enabled = true;
			}
			else if (isCyclic[1])
			{
				btnMultiple.Text = "1 x 2";
				btnMultiple.Enabled = true;
			}
			else
			{
				// With no cyclic axis tiling makes no sense, so the option is switched off and
				// disabled rather than hidden.
				btnMultiple.Text = "1 x 1";
				btnMultiple.Checked = false;
				btnMultiple.Enabled = false;
				drawMultiple = false;
			}
		}
		#region Event Handler
		
		private void LMatrix_VisibleChanged(object sender, EventArgs e)
		{
			// The device is tied to the panel being shown. When hidden it is disposed and Reset
			// frees every resource that was created on it.
			if (Visible) InitRenderDevice();
			else
			{
				if (device != null)
				{
					device.Dispose();
					device = null;
				}
				Reset();
			}
		}



		private void device_DeviceReset(object sender, EventArgs e)
		{
			// Culling is off so the mesh stays visible from both sides when rotated, and lighting
			// is off because vertex colours carry the L-matrix values.
			device.RenderState.FillMode = FillMode.Solid;
			device.RenderState.CullMode = Cull.None;
			device.RenderState.Lighting = false;
			device.RenderState.ZBufferEnable = true;
		}
		
		#endregion
		#region Component Designer code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlDisplay = new System.Windows.Forms.Panel();
			this.btnBlackWhite = new System.Windows.Forms.CheckBox();
			this.btnScreenShot = new System.Windows.Forms.Button();
			this.dlgScreenShot = new System.Windows.Forms.SaveFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btn3D = new System.Windows.Forms.CheckBox();
			this.btnCenter = new System.Windows.Forms.Button();
			this.btnLabels = new System.Windows.Forms.CheckBox();
			this.btnMultiple = new System.Windows.Forms.CheckBox();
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
			this.pnlDisplay.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseWheel);
			this.pnlDisplay.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseDown);
			this.pnlDisplay.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseMove);
			this.pnlDisplay.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlDisplay_Paint);
			this.pnlDisplay.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlDisplay_MouseUp);
			// 
			// btnBlackWhite
			// 
			this.btnBlackWhite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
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
			this.btnScreenShot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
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
			this.dlgScreenShot.FileName = "L-Matrix.jpg";
			this.dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
			this.dlgScreenShot.Title = "Bildschirmfoto speichern...";
			// 
			// btn3D
			// 
			this.btn3D.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn3D.Appearance = System.Windows.Forms.Appearance.Button;
			this.btn3D.Location = new System.Drawing.Point(270, 60);
			this.btn3D.Name = "btn3D";
			this.btn3D.Size = new System.Drawing.Size(50, 20);
			this.btn3D.TabIndex = 6;
			this.btn3D.Text = "3D";
			this.btn3D.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.btn3D, "Umschalten zwischen zwei- und dreidimensionaler Ansicht");
			this.btn3D.UseVisualStyleBackColor = true;
			this.btn3D.CheckedChanged += new System.EventHandler(this.btn3D_CheckedChanged);
			// 
			// btnCenter
			// 
			this.btnCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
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
			this.btnLabels.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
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
			// btnMultiple
			// 
			this.btnMultiple.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMultiple.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnMultiple.Location = new System.Drawing.Point(270, 86);
			this.btnMultiple.Name = "btnMultiple";
			this.btnMultiple.Size = new System.Drawing.Size(50, 20);
			this.btnMultiple.TabIndex = 9;
			this.btnMultiple.Text = "2 x 2";
			this.btnMultiple.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip.SetToolTip(this.btnMultiple, "Umschalten zwischen einfacher und mehrfacher Darstellung");
			this.btnMultiple.UseVisualStyleBackColor = true;
			this.btnMultiple.CheckedChanged += new System.EventHandler(this.btnMultiple_CheckedChanged);
			// 
			// LMatrix
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 270);
			this.Controls.Add(this.btnMultiple);
			this.Controls.Add(this.btnLabels);
			this.Controls.Add(this.btnCenter);
			this.Controls.Add(this.btn3D);
			this.Controls.Add(this.btnScreenShot);
			this.Controls.Add(this.btnBlackWhite);
			this.Controls.Add(this.pnlDisplay);
			this.VisibleChanged += new System.EventHandler(this.LMatrix_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion




		#region Label Functions
		
		private Hashtable LabelList
		{
			get
			{
				Hashtable labelList = null;
				try
				{
					// Both accessors wait at most 100 ms. On a timeout the getter logs and returns
					// null and the setter logs and keeps the previous table.
					labelListLock.AcquireReaderLock(100);
					try { labelList = this.labelList; }
					finally { labelListLock.ReleaseReaderLock(); }
				}
				catch (ApplicationException e)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to read from UMatrix.labelList.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
				return labelList;
			}
			
			set
			{
				try
				{
					labelListLock.AcquireWriterLock(100);
					try { labelList = value; }
					finally { labelListLock.ReleaseWriterLock(); }
				}
				catch (ApplicationException e)
				{
					Context.ErrorLog.WriteLine("A timeout occured while trying to write to UMatrix.labelList.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
			}
		}
		
		

		#endregion
		#region Navigation Functions



		private void InitNavigation()
		{
			mousePos = Point.Empty;
			rotating = false;
			moving = false;
			is3D = false;
			drawMultiple = false;
			showLabels = false;
			labelList = new Hashtable();
			labelListLock = new ReaderWriterLock();
			snapShot = null;

			try
			{
				// The path is relative to the working directory. If the cursor cannot be loaded,
				// right-drag rotation still works with the default cursor.
				rotateCursor = new Cursor("resources\\Rotate.cur");
			}
			catch (Exception e)
			{
				Context.ErrorLog.WriteLine("An external cursor could not be loaded.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				rotateCursor = null;
			}

			CenterView();
		}
		
		
	
		private void UpdateNavigation(ISnapShot snapShot)
		{
			// Create a Sprite to draw the Labels
			if (labels == null)
			{
				// These are created once per device and recreated only after Reset has disposed
				// them.
				labels = new Sprite(device);
				labelFont = meshCreator.GetLabelFont(device);
				texPoint = meshCreator.CreatePointTexture(device);
			}
			
			// The snapshot is kept so the button handlers can rerun Update with the latest data.
			this.snapShot = snapShot;
		}
		
		
		
		private void SetupTransformMatrices()
		{
			// camera aspect ratio
			float width = pnlDisplay.Width;
			float height = pnlDisplay.Height;
			// A zero-sized panel, for example when minimized, falls back to aspect 1 to avoid
			// dividing by zero.
			float aspect = (width == 0 || height == 0) ? 1 : width / height;
			
			// build matrices
			Matrix modelView = Matrix.LookAtLH(camPos, camTarget, camY);
			// This is a 45 degree field of view with near plane 1 and far plane 100; the wheel
			// handler keeps the camera at least 3 units from its target.
			Matrix projection = Matrix.PerspectiveFovLH((float) Math.PI / 4, aspect, 1.0f, 100.0f);
			
			// apply matrices
			device.Transform.World = Matrix.Identity;
			device.Transform.View = modelView;
			device.Transform.Projection = projection;
			
			// save view-projection matrix
			matrix = modelView * projection;
		}
		
		
		
		private void NormalizeCamera()
		{
			// normalize y and x units
			Vector3 camDir = camTarget - camPos;
			// Rotation steps can leave the camera axes slightly skewed. Rebuilding each axis by
			// cross products with the view direction keeps them perpendicular and of unit length.
			camY = Vector3.Cross(camX, camDir);
			camY *= -1.0f / camY.Length();
			camX = Vector3.Cross(camY, camDir);
			camX *= 1.0f / camX.Length();
		}
		
		
		
		private void RenderLabels()
		{
			if (labels == null) return;
		
			labels.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortTexture);
			Hashtable labelList = LabelList;
			
			
			// Iterate Visualization Cycles
			foreach (Matrix world in meshWorld)
			{
				// Iterate Labels
				foreach (DictionaryEntry entry in labelList)
				{
					string label = (string) entry.Key;
					Vector4 vec = (Vector4) entry.Value;
					
					// Calculate current label position
					vec = Multiply(vec, world);
					Point pos = TransformCoords(vec);
					// Points behind the camera come back as Point.Empty, so a label landing
					// exactly on pixel (0, 0) is skipped as well.
					if (!pos.IsEmpty)
						DrawLabel(label, pos);
				}
			}
			
			labels.End();
		}
		
		
		
		private void DrawLabel(string text, Point pos)
		{
			labels.Draw2D(texPoint, PointF.Empty, 0, new PointF(pos.X-2, pos.Y-2), Color.White);
			Color front = meshCreator.FrontColor;
			Color back  = meshCreator.BackColor;
			Rectangle rect  = labelFont.MeasureString(labels, text, DrawTextFormat.NoClip, front);
			
			// The four offset copies in the back colour, one pixel left, right, up and down of (7,
			// -5), form an outline so the front-colour text stays readable on any mesh colour.
			rect.Location = new Point(pos.X + 7, pos.Y - 6);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, back);
			rect.Location = new Point(pos.X + 6, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, back);
			rect.Location = new Point(pos.X + 8, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, back);
			rect.Location = new Point(pos.X + 7, pos.Y - 4);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, back);
			rect.Location = new Point(pos.X + 7, pos.Y - 5);
			labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, front);
		}
		
		
		
		private void CenterView()
		{
			// The camera looks along +Z at the origin from 22.5 units away, where the 20-unit-wide
			// map fills most of the 45 degree view.
			camPos    = new Vector3(0, 0, -22.5f);
			camTarget = new Vector3(0, 0, 0);
			camX      = new Vector3(1, 0, 0);
			camY      = new Vector3(0, 1, 0);
		}
		
		
		
		private Point TransformCoords(Vector4 vec)
		{
			// Transform the coords...
			vec = Multiply(vec, matrix);
			
			// Check if the point is visible... (still in front of front clipping plane and before back clipping plane)
			if (vec.Z <= 0.0f) return Point.Empty;
			
			// Calculate Screen Coordinates
			float x = (vec.X / vec.W + 1.0f) / 2.0f;
			// Normalized device coordinates from -1 to 1 are mapped to 0 to 1, and Y is flipped
			// because screen Y grows downward. Example: NDC (0, 0) on a 256 by 256 panel gives
			// pixel (128, 128).
			float y = 1.0f - (vec.Y / vec.W + 1.0f) / 2.0f;

			// Return Screen Coordinates
			int width = pnlDisplay.Width;
			int height = pnlDisplay.Height;
			return new Point((int) Math.Round(width * x), (int) Math.Round(height * y));
		}
		
		
		
		private Vector4 Multiply(Vector4 vec, Matrix mat)
		{
			Vector4 result = new Vector4();
			
			// This follows the DirectX row-vector convention, so a result component is the vector
			// dotted with a matrix column, the same order as device.Transform.
			result.X = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41;
			result.Y = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42;
			result.Z = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43;
			result.W = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44;
			
			return result;
		}
		#endregion
		#region Panning and Rotating
		
		private void pnlDisplay_Paint(object sender, PaintEventArgs e)
		{
			DrawDisplay();
		}
		
		
		
		private void pnlDisplay_MouseDown(object sender, MouseEventArgs e)
		{
			switch (e.Button)
			{
				case MouseButtons.Left:
					moving = true;
					mousePos = new Point(e.X, e.Y);
					break;
					
				case MouseButtons.Right:
					rotating = true;
					mousePos = new Point(e.X, e.Y);
					if (rotateCursor != null) pnlDisplay.Cursor = rotateCursor;
					break;
				
				// Any other button cancels both drag modes.
				default:
					moving = false;
					rotating = false;
					break;
			}
			// The panel takes focus so WinForms delivers mouse wheel events to it.
			pnlDisplay.Focus();
			DrawDisplay();
		}
		
		
		
		private void pnlDisplay_MouseWheel(object sender, MouseEventArgs e)
		{
			Vector3 camDir = camTarget - camPos;
			Vector3 zoom = Vector3.Normalize(camDir);
			if (e.Delta < 0) zoom = -zoom;
			camPos += zoom;
			
			// Each wheel notch moves the camera one unit along its view direction. If that brings
			// it closer than 3 units (squared length 9), it is placed exactly 3 units in front of
			// the target.
			if (Vector3.Subtract(camTarget, camPos).LengthSq() < 9.0f)
				camPos = camTarget - 3 * Vector3.Normalize(camDir);
			
			DrawDisplay();
		}
		
		
		
		private void pnlDisplay_MouseUp(object sender, MouseEventArgs e)
		{
			if (!moving && !rotating) return;
			switch (e.Button)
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
		
		
		
		private void pnlDisplay_MouseMove(object sender, MouseEventArgs e)
		{
			if (!moving && !rotating) return;
			float moveX = e.X - mousePos.X;
			float moveY = e.Y - mousePos.Y;
			mousePos = new Point(e.X, e.Y);

			// panning
			if (moving)
			{
				// The drag is taken as a fraction of the panel and scaled by the distance to the
				// target, so panning speed matches the visible area at any zoom.
				moveX /= pnlDisplay.Width;
				moveY /= pnlDisplay.Height;
				Vector3 camDir = camTarget - camPos;
				float length = camDir.Length();
				Vector3 panningX = (+ length) * camX;
				Vector3 panningY = (- length) * camY;
				camPos    -= moveX * panningX + moveY * panningY;
				// Camera and target move by the same vector, so the view direction stays the same.
				camTarget -= moveX * panningX + moveY * panningY;
			}
			
			// rotating
			if (rotating)
			{
				// Dragging across the full panel width or height rotates by pi radians.
				float angleX = (float) (Math.PI * moveX / pnlDisplay.Width);
				float angleY = (float) (Math.PI * moveY / pnlDisplay.Height);
				Vector3 camDir = camTarget - camPos;
				Matrix matrixX = Matrix.RotationAxis(camX, angleY);
				Matrix matrixY = Matrix.RotationAxis(camY, angleX);

				camDir.TransformCoordinate(matrixY);
				camDir.TransformCoordinate(matrixX);
				camX.TransformCoordinate(matrixY);
				camY.TransformCoordinate(matrixX);

				// The target stays fixed while the position is recomputed from the rotated
				// direction, so the camera orbits the target.
				camPos = camTarget - camDir;
				NormalizeCamera();
			}

			DrawDisplay();
		}
		#endregion

		

		private void btnScreenShot_Click(object sender, EventArgs e)
		{
			if (dlgScreenShot.ShowDialog() != DialogResult.OK) return;
			ImageFileFormat format;
			// FilterIndex is 1-based and follows the order of the Filter string: JPEG, PNG,
			// Bitmap.
			switch (dlgScreenShot.FilterIndex)
			{
				case 1:  format = ImageFileFormat.Jpg; break;
				case 2:  format = ImageFileFormat.Png; break;
				case 3:  format = ImageFileFormat.Bmp; break;
				default: format = ImageFileFormat.Jpg; break;
			}

			Surface backbuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono);
			try { SurfaceLoader.Save(dlgScreenShot.FileName, format, backbuffer); } finally { backbuffer.Dispose(); }
		}



		private void btnBlackWhite_CheckedChanged(object sender, EventArgs e)
		{
			colorScale = btnBlackWhite.Checked ? ColorScale.BlackWhite : ColorScale.BlueGreenYellowOrangeRed;
			Update(snapShot);
			DrawDisplay();
		}



		private void btn3D_CheckedChanged(object sender, EventArgs e)
		{
			is3D = btn3D.Checked;
			Update(snapShot);
			DrawDisplay();
		}



		private void btnLabels_CheckedChanged(object sender, EventArgs e)
		{
			showLabels = btnLabels.Checked;
			// Label positions are always computed, so showing them only needs a redraw.
			DrawDisplay();
		}



		private void btnMultiple_CheckedChanged(object sender, EventArgs e)
		{
			drawMultiple = btnMultiple.Checked;
			// Clearing the cached tile matrices makes RenderMesh rebuild them for the new setting.
			meshWorld = null;
			Update(snapShot);
			DrawDisplay();
		}



		private void btnCenter_Click(object sender, EventArgs e)
		{
			CenterView();
			DrawDisplay();
		}
	}
}
