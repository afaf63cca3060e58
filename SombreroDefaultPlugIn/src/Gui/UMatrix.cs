/*
 * Shows a U-Matrix of a map of units as a coloured Direct3D mesh inside a panel, with winning
 * units marked by name labels. Update builds the mesh once from the map's topology, using the
 * device, and keeps the snapshot; CalculateDisplay then writes each unit's colour and height into
 * the mesh and publishes the label positions. DrawDisplay sets the camera matrices, draws one or
 * more translated copies of the mesh and then the labels. The device exists only while the control
 * is visible, so Update must follow becoming visible. The label table is swapped under a
 * reader-writer lock; the mouse handlers only change the camera vectors and redraw.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.Gui;

namespace Sombrero.DefaultPlugIn.Gui
{
	public class UMatrix : VisualizationBase
	{
		private static readonly string NAME = "U-Matrix";
		private static readonly string ID = "BEBD0644-64E4-45be-9682-FC5C5214CD4B";
		#region Lokale Attribute (Unterwindows)
		/// <summary>
		/// Null while the control is hidden or when device creation failed; every drawing path
		/// checks it first.
		/// </summary>
		private Device device;
		#endregion
		#region Lokale Attribute (Repräsentation der Visualisierung)
		/// <summary>
		/// Built lazily by Update and disposed by Reset; its vertex i holds unit i once
		/// CalculateDisplay has run.
		/// </summary>
		private Mesh mesh;
		/// <summary>
		/// Extent of one tile in world units, including one extra cell spacing, used as the offset
		/// between copies.
		/// </summary>
		private SizeF meshSize;
		/// <summary>
		/// Cached world translations, one per drawn copy; null means RenderMesh rebuilds them on
		/// the next frame.
		/// </summary>
		private Matrix[] meshWorld;
		/// <summary>
		/// Copied from the topology; index 0 is treated as the horizontal axis and index 1 as the
		/// vertical one when tiling.
		/// </summary>
		private bool[] isCyclic;
		private Size mapSize;
		private MeshCreator meshCreator;
		#endregion
		#region Lokale Attribute (Farbeigenschaften)
		private Color backColor;
		private ColorScale colorScale;
		#endregion
		#region Lokale Attribute (Navigation)
		/// <summary>
		/// View times projection of the last frame, kept so TransformCoords can project label
		/// positions to pixels.
		/// </summary>
		private Matrix matrix;
		private Cursor rotateCursor;
		private Sprite labels;
		private Microsoft.DirectX.Direct3D.Font labelFont;
		private Texture texPoint;
		private Point mousePos;
		private bool rotating, moving;
		private bool is3D, drawMultiple, showLabels;
		/// <summary>
		/// camX and camY are unit right and up vectors kept perpendicular to the view direction by
		/// NormalizeCamera.
		/// </summary>
		private Vector3 camPos, camTarget, camX, camY;
		/// <summary>
		/// The button handlers replay Update with this, so it is null until the first Update.
		/// </summary>
		private ISnapShot snapShot;
		/// <summary>
		/// Maps a label name to the unscaled world position of its unit; replaced as a whole
		/// through LabelList.
		/// </summary>
		private Hashtable labelList;
		private ReaderWriterLock labelListLock;
		private CheckBox btnBlackWhite;
		private Button btnScreenShot;
		private SaveFileDialog dlgScreenShot;
		private ToolTip toolTip;
		private IContainer components;
		private CheckBox btn3D;
		private Button btnCenter;
		private CheckBox btnLabels;
		private Panel pnlDisplay;
		private CheckBox btnMultiple;
		/// <summary>
		/// Lets UpdateBtnMultiple re-invoke itself on the UI thread.
		/// </summary>
		private delegate void UpdateControls();
		#endregion
		#region Konstruktoren
		public UMatrix(IApplicationContext context) : base(context)
		{
			// Attribute initialisieren
			device = null;
			mesh = null;
			meshWorld = null;
			meshCreator = MeshCreator.Instance;
			backColor = Color.White;
			colorScale = ColorScale.BlueGreenYellowOrangeRed;

			// Navigation initialisieren
			InitNavigation();

			InitializeComponent();
			this.Text = NAME;
		}
		#endregion
		#region Operationen (Public)
		/// <summary>
		/// A null info is accepted; otherwise both axes need at least 2 units, because Update
		/// divides by Width - 1 and Height - 1.
		/// </summary>
		public override bool IsSupported(IVisualizationInfo info)
		{
			if (info == null) {
				return true;
			}

			return info.NumDimensions == 2 &&
				info.Dimensions[0] >= 2 && info.Dimensions[1] >= 2;
		}
		public override void Update(ISnapShot snapShot)
		{
			if (snapShot == null) {
				return;
			}

			// Only the first Update after construction or Reset builds the mesh; later calls just
			// refresh the stored snapshot.
			if (mesh == null) {
				ITopology topology = snapShot.Som.Topology;
				isCyclic = topology.IsCyclic.Clone() as bool[];

				mapSize = new Size(topology.Dimensions[0], topology.Dimensions[1]);

				// Mehrfach-Button anpassen
				UpdateBtnMultiple();

				// Mesh-Größe bestimmen
				float l = 20.0f / mapSize.Width;
				// a is unit 0, b is unit Dimensions[0] - 1, taken as the end of the first row, and
				// c is the last unit, so w spans the first row and h spans from the end of that
				// row to the last unit.
				double[] a = topology.GetLocation(0);
				double[] b = topology.GetLocation(topology.Dimensions[0] - 1);
				double[] c = topology.GetLocation(topology.NumNeurons - 1);
				float w = (float)(b[0] - a[0]);
				float h = (float)(c[1] - b[1]);
				// Add one cell spacing so tiles of a cyclic map butt up without overlap. Example:
				// 10 units across at x 0..9 gives w = 9 + 9/9 = 10, and with l = 20/10 = 2 the
				// mesh is 20 wide.
				w += w / (mapSize.Width - 1); // Abstand berücksichtigen
				h += h / (mapSize.Height - 1);
				this.meshSize = new SizeF(l * w, l * h);

				// Achtung: Größe wird nach links/oben versetzt (s.u.)!

				// Mesh erzeugen
				mesh = meshCreator.CreateMatrixMesh(device, topology);
			}

			// Navigation aktualisieren
			UpdateNavigation(snapShot);

			base.Update(snapShot);
		}
		public override void DrawDisplay()
		{
			if (device == null)
				return;

			try 
			{
				device.Clear(ClearFlags.Target | ClearFlags.ZBuffer,
					backColor, 1.0f, 0);
				device.BeginScene();
		
				// setup the view and projection transformation matrices
				SetupTransformMatrices();

				// render the mesh
				if (mesh != null) {
					RenderMesh();
				}

				// beschriften
				if (showLabels) {
					RenderLabels();
				}

				device.EndScene();
				device.Present();
			}
			catch (Exception e) {
				this.Context.ErrorLog.WriteLine("An error occured while drawing "+
					"visualization.\r\nMessage: {0}\r\nTrace: {1}", 
					e.Message, e.StackTrace);
			}
		}
		/// <summary>
		/// Runs only after the mesh exists. Colour and height both come from the normalised value
		/// n. Example: u = 5, min = 2 and max = 8 give n = 0.5. In 3D the vertex moves 2n units
		/// toward the camera.
		/// </summary>
		public override void CalculateDisplay(ISnapShot snapShot)
		{
			if (mesh == null)
				return;

			ISom som = snapShot.Som;
			ITopology topology = som.Topology;
			int count = som.NumNeurons;

			// Gewinner suchen
			int[] winners = new int[som.Winners.Count];
			for (int i=0; i<winners.Length; i++) {
				winners[i] = som.Winners[i].Neuron;
			}

			// Berechnen
			float min, max;
			float[] u = CalcUMatrix(som, out min, out max);

			CustomVertex.PositionColored[] data = new CustomVertex.PositionColored[count];
			float l = 20.0f / mapSize.Width;
			float f = is3D ? 2.0f : 0.0f;

			for (int i=0; i<count; i++) {
				// Equal min and max, such as a map with identical weights, would divide by zero,
				// so every unit gets 0 instead.
				float n = (min == max) ? 0.0f : (u[i]-min)/(max-min);
				Color c = colorScale.GetColorForValue(n);
				double[] loc = topology.GetLocation(i);
		
				data[i].X = (float)loc[0] * l;
				// Y is negated so that increasing grid rows run down the screen.
				data[i].Y = (float)-loc[1] * l;
				data[i].Z = -n * f;
				data[i].Color = c.ToArgb();
			}

			// in Mesh schreiben
			if (mesh != null) {
				mesh.SetVertexBufferData(data, LockFlags.None);
			}

			// A fresh table is filled and then published, so a concurrent reader sees either the
			// whole old table or the whole new one. Winner i is named from data row i, and a
			// repeated name overwrites its earlier entry.
			Hashtable labelList = new Hashtable();
			int nameColumn = snapShot.NameColumn;
			for (int i=0; i<som.Winners.Count; i++) {
				int neuron = som.Winners[i].Neuron;
				Vector4 vec = new Vector4(
					data[neuron].X, data[neuron].Y, data[neuron].Z, 1.0f);

				string name = snapShot.DataPool.Rows[i][nameColumn].ToString();
				labelList[name] = vec;
			}

			this.LabelList = labelList;
		}
		/// <summary>
		/// Frees everything tied to the current device and map; the next Update rebuilds the mesh
		/// for whatever topology it brings.
		/// </summary>
		public override void Reset()
		{
			if (mesh != null) {
				mesh.Dispose();
				mesh = null;
				meshWorld = null;
			}

			// labels, labelFont and texPoint are created together in UpdateNavigation, so one null
			// check covers all three.
			if (labels != null) {
				labels.Dispose();
				labels = null;
				labelFont.Dispose();
				labelFont = null;
				texPoint.Dispose();
				texPoint = null;
			}

			// The button handlers update with this snapshot, so the old model's one is dropped.
			this.snapShot = null;

			base.Reset();
		}
		public override string Name
		{
			get { return NAME; }
		}
		public override string Id
		{
			get { return ID; }
		}
		#endregion
		#region Operationen (Private)

		// --- Kontekt

		private void InitRenderDevice()
		{
			// Windowed rendering with a 16-bit depth buffer. SwapEffect.Copy also leaves the back
			// buffer intact after Present, which the screenshot button reads.
			PresentParameters pp = new PresentParameters();
			pp.Windowed = true;
			pp.SwapEffect = SwapEffect.Copy;
			pp.EnableAutoDepthStencil = true;
			pp.AutoDepthStencilFormat = DepthFormat.D16;

			this.device = this.Context.CreateDevice(this.pnlDisplay, pp);
			if (device == null) {
				return;
			}

			// set up events
			device.DeviceReset += new EventHandler(device_DeviceReset);

			// manually call reset once to initialize state
			device_DeviceReset(device, new EventArgs());
		}

		// --- Berechnungen

		private float[] CalcUMatrix(ISom som,
			out float minimum, out float maximum)
		{
			// Each unit's value is the sum, not the mean, of data distances to its topology
			// neighbours. Example: distances 1.5, 2.0 and 0.5 give 4.0. A unit with fewer
			// neighbours therefore scores lower for the same distances. max starts at 0, so
			// distances are taken as non-negative.
			float[] u = new float[som.NumNeurons];

			double min = double.MaxValue;
			double max = 0.0;
			ITopology topology = som.Topology;
			for (int i=0; i<som.NumNeurons; i++) {
				int[] neighbors = topology.GetNeighbors(i);
				double dist = 0.0;
				for (int j=0; j<neighbors.Length; j++) {
					dist += som.GetDataDistance(i, neighbors[j]);
				}
				if (dist > max) {
					max = dist;
				}
				if (dist < min) {
					min = dist;
				}

				u[i] = (float)dist;
			}

			minimum = (float)min;
			maximum = (float)max;
			return u;
		}

		// --- Rendern

		private void RenderMesh()
		{
			// Without tiling, or without any cyclic axis, one copy is centred on the origin; the
			// mesh grows right and down from its origin, hence -W/2 and +H/2. With a cyclic x axis
			// and W = 20, the copies cover -20..0 and 0..20.
			if (meshWorld == null) {
				if (drawMultiple) {
					if (isCyclic[0] && isCyclic[1]) {
						meshWorld = new Matrix[4];
						meshWorld[0] = Matrix.Translation(-this.meshSize.Width,
							this.meshSize.Height, 0);
						meshWorld[1] = Matrix.Translation(0,
							this.meshSize.Height, 0);
						meshWorld[2] = Matrix.Translation(-this.meshSize.Width,
							0, 0);
						meshWorld[3] = Matrix.Translation(0,
							0, 0);
					}
					else if (isCyclic[0]) {
						meshWorld = new Matrix[2];
						meshWorld[0] = Matrix.Translation(-this.meshSize.Width,
							this.meshSize.Height/2, 0);
						meshWorld[1] = Matrix.Translation(0,
							this.meshSize.Height/2, 0);
					}
					else if (isCyclic[1]) {
						meshWorld = new Matrix[2];
						meshWorld[0] = Matrix.Translation(this.meshSize.Width/-2,
							this.meshSize.Height, 0);
						meshWorld[1] = Matrix.Translation(this.meshSize.Width/-2,
							0, 0);
					}
					else {
						meshWorld = new Matrix[1];
						meshWorld[0] = Matrix.Translation(this.meshSize.Width/-2,
							this.meshSize.Height/2, 0);
					}
				}
				else {
					meshWorld = new Matrix[1];
					meshWorld[0] = Matrix.Translation(this.meshSize.Width/-2,
						this.meshSize.Height/2, 0);
				}
			}

			// Every copy draws the same subset 0; only the world transform differs.
			foreach (Matrix m in this.meshWorld) {
				device.Transform.World = m;
				mesh.DrawSubset(0);
			}
		}

		// --- Darstellung

		private void UpdateBtnMultiple()
		{
			// Update may run off the UI thread, so the call is marshalled. The text shows copies
			// across by copies down; a map with no cyclic axis cannot be tiled, so the button and
			// the flag are turned off.
			if (InvokeRequired) {
				Invoke(new UpdateControls(this.UpdateBtnMultiple));
			}
			else if (isCyclic[0] && isCyclic[1]) {
				this.btnMultiple.Text = "2 x 2";
				this.btnMultiple.Enabled = true;
			}
			else if (isCyclic[0]) {
				this.btnMultiple.Text = "2 x 1";
				this.btnMultiple.Enabled = true;
			}
			else if (isCyclic[1]) {
				this.btnMultiple.Text = "1 x 2";
				this.btnMultiple.Enabled = true;
			}
			else {
				this.btnMultiple.Text = "1 x 1";
				this.btnMultiple.Checked = false;
				this.btnMultiple.Enabled = false;
				this.drawMultiple = false;
			}
		}

		#endregion
		#region Ereignisse
		/// <summary>
		/// Showing creates the device, but the mesh waits for the next Update. Hiding disposes the
		/// device first, then Reset frees the mesh and sprite resources made with it.
		/// </summary>
		private void UMatrix_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible) {
				InitRenderDevice();
			}
			else {
				if (device != null) {
					device.Dispose();
					device = null;
				}
				Reset();
			}
		}
		/// <summary>
		/// Render states are lost when the device resets. Culling is off so the mesh stays visible
		/// from behind after rotation, and lighting is off so vertex colours show unchanged.
		/// </summary>
		private void device_DeviceReset(object sender, System.EventArgs e)
		{
			device.RenderState.FillMode = FillMode.Solid;
			device.RenderState.CullMode = Cull.None;
			device.RenderState.Lighting = false;
			device.RenderState.ZBufferEnable = true;
		}
		#endregion

		#region Der vom Windows Form-Designer generierte Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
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
			this.pnlDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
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
			this.dlgScreenShot.FileName = "U-Matrix.jpg";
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
			// UMatrix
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
			this.VisibleChanged += new System.EventHandler(this.UMatrix_VisibleChanged);
			this.ResumeLayout(false);
		}
		#endregion

		#region Methoden

		// --- Hilfsmethoden für Navigation ---

		private Hashtable LabelList
		{
			// Waits at most 100 ms. On a timeout the exception is logged and null is returned.
			get {
				Hashtable list = null;

				try {
					this.labelListLock.AcquireReaderLock(100);
          try {
						list = this.labelList;
					} finally {
						this.labelListLock.ReleaseReaderLock();
					}
				}
				catch (ApplicationException e) {
					this.Context.ErrorLog.WriteLine("A timeout occured while trying to read " +
						"from UMatrix.labelList.\r\nMessage: {0}\r\nTrace: {1}",
						e.Message, e.StackTrace);
				}

				return list;
			}
			// On a timeout the new table is dropped and the previous one stays in place.
			set {
				try {
					this.labelListLock.AcquireWriterLock(100);
					try {
						this.labelList = value;
					} finally {
						this.labelListLock.ReleaseWriterLock();
					}
				}
				catch (ApplicationException e) {
					this.Context.ErrorLog.WriteLine("A timeout occured while trying to " +
						"write to UMatrix.labelList.\r\nMessage: {0}\r\n" +
						"Trace: {1}", e.Message, e.StackTrace);
				}
			}
		}
		private void InitNavigation()
		{
			// Parameter
			this.mousePos = Point.Empty;
			this.rotating = false;
			this.moving = false;
			this.is3D = false;
			this.drawMultiple = false;
			this.showLabels = false;

			this.labelList = new Hashtable();
			this.labelListLock = new ReaderWriterLock();
			this.snapShot = null;

			// Ressourcen
			try {
				// The relative path resolves against the process's current directory; if loading
				// fails the cursor stays null and rotation keeps the default cursor.
				this.rotateCursor = new Cursor("resources\\Rotate.cur");
			}
			catch (Exception e) {
				this.Context.ErrorLog.WriteLine("An external cursor could not be loaded." +
					"\r\nMessage: {0}\r\nTrace: {1}", 
					e.Message, e.StackTrace);
				this.rotateCursor = null;
			}

			// Matrix
			CenterView();
		}
		private void UpdateNavigation(ISnapShot snapShot)
		{
			// The sprite, font and point texture are created once per device and freed together by
			// Reset.
			if (this.labels == null) {
				this.labels = new Sprite(device);
				this.labelFont = meshCreator.GetLabelFont(device);
				this.texPoint = meshCreator.CreatePointTexture(device);
			}
			this.snapShot = snapShot;
		}
		private void SetupTransformMatrices()
		{
			// set the view transform
			float width = pnlDisplay.Width;
			float height = pnlDisplay.Height;
			// A zero-sized panel, for example while minimised, would make the aspect ratio divide
			// by zero, so 1 is used.
			float aspect = (width == 0.0f || height == 0.0f) ? 1.0f : width/height;

			Matrix from3d = Matrix.LookAtLH(
				this.camPos, this.camTarget, this.camY);
			device.Transform.View = from3d;
		
			// set the projection transform
			Matrix to3d = Matrix.PerspectiveFovLH(
				(float)Math.PI/4.0f, aspect, 1.0f, 100.0f);
			device.Transform.Projection = to3d;
		
			// set the world matrix to identity
			device.Transform.World = Matrix.Identity;

			// Transformationsmatrix bestimmen
			this.matrix = (from3d * to3d);
		}

		// Kamera normieren
		private void NormalizeCamera()
		{
			// X und Y Vektoren der Kamera sollen auf der View-Ebene liegen
			Vector3 viewDir = this.camTarget - this.camPos;

			// Recomputes the camera axes after rotation so that camX, camY and the view direction
			// are again mutually perpendicular unit vectors.
			this.camY = Vector3.Cross(this.camX, viewDir);
			// Negating keeps camY pointing up. Example: camX = (1,0,0), viewDir = (0,0,22.5) gives
			// cross (0,-22.5,0), so camY becomes (0,1,0) and camX then (1,0,0).
			this.camY *= -1.0f / this.camY.Length();

			// No negation here: camY (0,1,0) crossed with viewDir (0,0,22.5) already gives
			// (22.5,0,0), pointing right.
			this.camX = Vector3.Cross(this.camY, viewDir);
			this.camX *= 1.0f / this.camX.Length();
		}

		/// <summary>
		/// Each label is drawn once per mesh copy, using that copy's translation, so meshWorld must
		/// already be set by RenderMesh. A projection exactly at pixel (0,0) equals Point.Empty and
		/// is skipped as well.
		/// </summary>
		private void RenderLabels()
		{
			if (this.labels == null) {
				return;
			}

			this.labels.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortTexture);

			Hashtable labels = this.LabelList;
			foreach (Matrix m in this.meshWorld) {
				foreach (DictionaryEntry e in labels) {
					string text = (string)e.Key;
					Vector4 vec = (Vector4)e.Value;

					vec = Multiply(vec, m);
					Point pos = TransformCoords(vec);
					if (!pos.IsEmpty) {
						DrawLabel(text, pos);
					}
				}
			}

			this.labels.End();
		}
		private void DrawLabel(string text, Point pos)
		{
			// The point texture is placed 2 pixels up and left of the unit's projected position.
			this.labels.Draw2D(this.texPoint, PointF.Empty, 0,
				new PointF(pos.X - 2, pos.Y - 2), Color.White);

			Color front = this.meshCreator.FrontColor;
			Color back = this.meshCreator.BackColor;

			// Only the measured size is used; each draw below replaces the location.
			Rectangle rc = this.labelFont.MeasureString(this.labels, text,
				DrawTextFormat.NoClip, front);
			// The text is drawn in the back colour at four 1-pixel offsets around pos + (7,-5),
			// then in the front colour on top, giving an outline readable on any surface colour.
			rc.Location = new Point(pos.X + 7, pos.Y - 6);
			this.labelFont.DrawText(this.labels, text,
				rc, DrawTextFormat.NoClip, back);

			rc.Location = new Point(pos.X + 6, pos.Y - 5);
			this.labelFont.DrawText(this.labels, text,
				rc, DrawTextFormat.NoClip, back);

			rc.Location = new Point(pos.X + 8, pos.Y - 5);
			this.labelFont.DrawText(this.labels, text,
				rc, DrawTextFormat.NoClip, back);

			rc.Location = new Point(pos.X + 7, pos.Y - 4);
			this.labelFont.DrawText(this.labels, text,
				rc, DrawTextFormat.NoClip, back);

			rc.Location = new Point(pos.X + 7, pos.Y - 5);
			this.labelFont.DrawText(this.labels, text,
				rc, DrawTextFormat.NoClip, front);
		}

		/// <summary>
		/// The camera is 22.5 units in front of the origin on -z, looking along +z with y up. With
		/// a 45 degree field of view about 18.6 world units fit vertically.
		/// </summary>
		private void CenterView()
		{
			this.camPos = new Vector3(0.0f, 0.0f, -22.5f);
			this.camTarget = new Vector3(0.0f, 0.0f, 0.0f);
			this.camX = new Vector3(1.0f, 0.0f, 0.0f);
			this.camY = new Vector3(0.0f, 1.0f, 0.0f);
		}

		/// <summary>
		/// Points with clip-space Z at or below 0, that is nearer than the near plane or behind the
		/// camera, are rejected. Otherwise clip space maps to pixels: x/w = 0 gives width/2, and
		/// y/w = 1 gives row 0 because screen y grows downward.
		/// </summary>
		private Point TransformCoords(Vector4 vec)
		{
			vec = Multiply(vec, this.matrix);
			if (vec.Z <= 0.0f) {
				return Point.Empty;
			}

			float xProj = (vec.X/vec.W + 1.0f) / 2.0f;
			float yProj = (1.0f - vec.Y/vec.W) / 2.0f;

			int width = pnlDisplay.Width;
			int height = pnlDisplay.Height;
			return new Point {
				X = (int)Math.Round(width * xProj),
				Y = (int)Math.Round(height * yProj)
			};
		}
		/// <summary>
		/// Computes the row vector times the matrix (v·M), the convention of Direct3D matrices,
		/// including W so that TransformCoords can divide by it.
		/// </summary>
		private Vector4 Multiply(Vector4 vec, Matrix mat)
		{
			return new Vector4 {
				X = vec.X*mat.M11 + vec.Y*mat.M21 + vec.Z*mat.M31 + vec.W*mat.M41,
				Y = vec.X*mat.M12 + vec.Y*mat.M22 + vec.Z*mat.M32 + vec.W*mat.M42,
				Z = vec.X*mat.M13 + vec.Y*mat.M23 + vec.Z*mat.M33 + vec.W*mat.M43,
				W = vec.X*mat.M14 + vec.Y*mat.M24 + vec.Z*mat.M34 + vec.W*mat.M44,
			};
		}

		private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawDisplay();
		}
		/// <summary>
		/// Left button starts panning, right button starts orbiting, and any other button cancels
		/// both. Focus lets the panel receive MouseWheel events.
		/// </summary>
		private void pnlDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			switch (e.Button) {
				// Verschieben starten
				case MouseButtons.Left:
					moving = true;
					this.mousePos = new Point(e.X, e.Y);
				break;

				// Rotation starten
				case MouseButtons.Right:
					rotating = true;
					this.mousePos = new Point(e.X, e.Y);
					if (this.rotateCursor != null) {
						this.pnlDisplay.Cursor = this.rotateCursor;
					}
					break;

				default:
					moving = false;
					rotating = false;
				break;
			}
	
			this.pnlDisplay.Focus();
			DrawDisplay();
		}
		/// <summary>
		/// Each wheel event moves the camera one world unit along the view direction, whatever the
		/// size of Delta. Example: at distance 3.5 a forward step gives 2.5, and since 6.25 &lt; 9
		/// the camera is placed at exactly 3 units.
		/// </summary>
		private void pnlDisplay_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Vector3 viewDir = camTarget - camPos;
			Vector3 normal = Vector3.Normalize(viewDir);
			if (e.Delta < 0)
				normal = -normal;

			camPos = camPos + normal;

			// Zu weit?
			if (Microsoft.DirectX.Vector3.Subtract(camTarget, camPos).LengthSq() < 9.0f) {
				camPos = camTarget - 3.0f * Microsoft.DirectX.Vector3.Normalize(viewDir);
			}

			DrawDisplay();
		}
		/// <summary>
		/// Only the drag belonging to the released button ends; the other one continues.
		/// </summary>
		private void pnlDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// es läuft nichts!
			if (!this.moving && !this.rotating) {
				return;
			}

			switch (e.Button) {
				case MouseButtons.Left:		// Verschieben beenden
					this.moving = false;
					break;
				case MouseButtons.Right:	// Rotation beenden
					this.rotating = false;
					this.pnlDisplay.Cursor = Cursors.Default;
					break;	
			}

			DrawDisplay();
		}
		/// <summary>
		/// Panning scales the pixel delta by the camera distance. Example: a 128-pixel drag on a
		/// 256-pixel panel at distance 22.5 shifts 11.25 units, and moving position and target
		/// together keeps the view direction. Rotation uses radians: dragging across the whole
		/// panel turns 180 degrees, orbiting the camera around its target.
		/// </summary>
		private void pnlDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// es läuft etwas?
			if (!this.moving && !this.rotating) {
				return;
			}

			float deltaX = (float)(e.X - this.mousePos.X);
			float deltaY = (float)(e.Y - this.mousePos.Y);
			this.mousePos = new Point(e.X, e.Y);
			
			if (this.moving) {
				// Maus- zu Szenenbewegung von Pixel zu Einheit
				deltaX /= pnlDisplay.Width;
				deltaY /= pnlDisplay.Height;

				Vector3 viewDir = this.camTarget - this.camPos;
				float length = viewDir.Length();
				Vector3 dx = length * this.camX;
				Vector3 dy = -length * this.camY;

				this.camPos -= deltaX*dx + deltaY*dy;
				this.camTarget -= deltaX*dx + deltaY*dy;
			}

			if (this.rotating) {
				// Maus- zu Szenenbewegung von Pixel zu Grad
				float rotX = (float)(Math.PI * deltaX / pnlDisplay.Width);
				float rotY = (float)(Math.PI * deltaY / pnlDisplay.Height);

				// compute the new camera coordinate system
				Vector3 viewDir = this.camTarget - this.camPos;
				Matrix mx = Matrix.RotationAxis(this.camX, rotY);
				Matrix my = Matrix.RotationAxis(this.camY, rotX);

				// viewDir is rotated about the old axes; each axis is turned only by the rotation
				// about the other, then NormalizeCamera makes them orthogonal again.
				viewDir.TransformCoordinate(my);
				viewDir.TransformCoordinate(mx);
				this.camX.TransformCoordinate(my);
				this.camY.TransformCoordinate(mx);

				this.camPos = this.camTarget - viewDir;
				NormalizeCamera();
			}

			DrawDisplay();
		}
		/// <summary>
		/// FilterIndex is 1-based in the dialog's filter order; any other value falls back to JPEG.
		/// The back buffer holds the last presented frame, and the surface is disposed even if
		/// saving throws.
		/// </summary>
		private void btnScreenShot_Click(object sender, System.EventArgs e)
		{
			if (this.dlgScreenShot.ShowDialog() != DialogResult.OK) {
				return;
			}

			ImageFileFormat format;
			switch (dlgScreenShot.FilterIndex) {
				case 1:
					format = ImageFileFormat.Jpg;
					break;
				case 2:
					format = ImageFileFormat.Png;
					break;
				case 3:
					format = ImageFileFormat.Bmp;
					break;
				default:
					format = ImageFileFormat.Jpg;
					break;
			}

			Surface s = this.device.GetBackBuffer(0, 0, BackBufferType.Mono);
			try { SurfaceLoader.Save(this.dlgScreenShot.FileName, format, s); } finally { s.Dispose(); }
		}

		/// <summary>
		/// Colours live in the vertex buffer written by CalculateDisplay, and DrawDisplay does not
		/// read colorScale, so Update is replayed with the stored snapshot.
		/// </summary>
		private void btnBlackWhite_CheckedChanged(object sender, System.EventArgs e)
		{
			this.colorScale = this.btnBlackWhite.Checked ? 
				ColorScale.WhiteBlack : ColorScale.BlueGreenYellowOrangeRed;
			Update(this.snapShot);
			DrawDisplay();
		}
		/// <summary>
		/// The heights are also written only with the vertices, so this replays Update too.
		/// </summary>
		private void btn3D_CheckedChanged(object sender, System.EventArgs e)
		{
			this.is3D = btn3D.Checked;
			Update(this.snapShot);
			DrawDisplay();
		}
		/// <summary>
		/// Label positions are already stored, so only the drawing flag changes.
		/// </summary>
		private void btnLabels_CheckedChanged(object sender, System.EventArgs e)
		{
			this.showLabels = btnLabels.Checked;
			DrawDisplay();
		}
		private void btnMultiple_CheckedChanged(object sender, System.EventArgs e)
		{
			// Clearing meshWorld makes RenderMesh rebuild the tile translations for the new mode.
			this.drawMultiple = btnMultiple.Checked;
			this.meshWorld = null;
			Update(this.snapShot);
			DrawDisplay();
		}
		private void btnCenter_Click(object sender, System.EventArgs e)
		{
			// Only the camera is reset; the map and its display modes are left unchanged.
			CenterView();
			DrawDisplay();
		}
		#endregion
	}
}
