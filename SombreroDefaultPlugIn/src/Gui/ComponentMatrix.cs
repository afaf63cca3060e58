using Sombrero.PlugIn.Gui;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using nBL = Sombrero.PlugIn.BusinessLogic;
using nSom = Sombrero.PlugIn.BusinessLogic.Som;
using nDX = Microsoft.DirectX;

namespace Sombrero.DefaultPlugIn.Gui
{
    public class ComponentMatrix : VisualizationBase
    {
        // the title to display
        private static readonly string NAME = "Komponentenmatrix";

        // the unique id of the view
        private static readonly string ID = "9c3ce147-5b2a-44c0-a07b-82f17bdcb01a";

        #region DirectX Variables

        // the current directX render device
        private Microsoft.DirectX.Direct3D.Device device = null;

        // the grid to display
        private Microsoft.DirectX.Direct3D.Mesh mesh = null;

        // the size of the mesh
        private SizeF meshSize;

        // the matrices of the mesh at important locations
        private Microsoft.DirectX.Matrix[] meshWorld = null;

        // flags for cyclic directions
        private bool[] isCyclic;

        // size of the som map
        private Size mapSize;

        // mesh builder
        private MeshCreator meshCreator = MeshCreator.Instance;

        // color of background
        private Color backColor = Color.White;

        // colors of stuff
        private ColorScale colorScale = ColorScale.BlueGreenYellowOrangeRed;

        #endregion

        #region Controls

        // toggle black and white
        private CheckBox btnBlackWhite;

        // save screenshot
        private Button btnScreenShot;

        // save screenshot file dialog
        private SaveFileDialog dlgScreenShot;

        // tooltips
        private ToolTip toolTip;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private CheckBox btn3D;
        private Button btnCenter;
        private CheckBox btnLabels;
        private Panel pnlDisplay;
        private CheckBox btnMultiple;
        private ComboBox cmbComponent;

        #endregion

        #region Navigation

        // our rotate cursor
        private Cursor rotateCursor;

        // camera position
        private nDX.Vector3 camPos;

        // where camera points at
        private nDX.Vector3 camTarget;

        // camera direction 90° to the right
        private nDX.Vector3 camX;

        // camera direction straight up
        private nDX.Vector3 camY;

        // last position of mouse cursor
        private Point mousePos;

        // are we rotating
        private bool rotating;

        // are we moving
        private bool moving;

        // draw in 3D
        private bool is3D;

        // draw multiple
        private bool drawMultiple;

        // show labels
        private bool showLabels;

        // our transformation matrix
        private nDX.Matrix matrix;

        // our label sprite
        private Microsoft.DirectX.Direct3D.Sprite labels = null;

        // font of labels
        private Microsoft.DirectX.Direct3D.Font labelFont = null;

        // a blank texture
        private Microsoft.DirectX.Direct3D.Texture texPoint = null;

        // current snapshot
        private nBL.ISnapShot snapShot = null;

        // current label lists, strings written upfront, points relative to map
        private Hashtable labelList = null;

        // lock to label list
        private ReaderWriterLock labelListLock = null;

        /// <summary>
        /// Gets or sets the list of labels to draw.
        /// </summary>
        /// <value>The label texts mapped to their positions on the map.</value>
        private Hashtable LabelList
        {
            get
            {
                Hashtable result = null;
                try
                {
                    // Waits at most 100 ms. On timeout the error is logged and null is returned,
                    // so callers must accept null.
                    labelListLock.AcquireReaderLock(100);
                    try
                    {
                        result = this.labelList;
                    }
                    finally
                    {
                        labelListLock.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException ex)
                {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to read from UMatrix.labelList.\r\nMessage: {0}\r\nTrace: {1}", ex.Message, ex.StackTrace);
                }
                return result;
            }
            set
            {
                try
                {
                    // On a write timeout the new table is dropped and only logged; the previous
                    // labels stay.
                    labelListLock.AcquireWriterLock(100);
                    try
                    {
                        this.labelList = value;
                    }
                    finally
                    {
                        labelListLock.ReleaseWriterLock();
                    }
                }
                catch (ApplicationException ex)
                {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to write to UMatrix.labelList.\r\nMessage: {0}\r\nTrace: {1}", ex.Message, ex.StackTrace);
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentMatrix"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public ComponentMatrix(nBL.IApplicationContext context) : base(context)
        {
            InitNavigation();
            InitializeComponent();

            // set view title
            this.Text = NAME;
        }

        /// <summary>
        /// Determines whether this instance is supported by an som plug-in.
        /// </summary>
        public override bool IsSupported(IVisualizationInfo info)
        {
            // A null info counts as supported. Otherwise only 2D maps of at least 2x2 are
            // accepted, which the mesh size math needs, since it divides by both sizes and reads a
            // second row.
            if (info == null) return true;
            return (info.NumDimensions == 2 && info.Dimensions[0] >= 2 && info.Dimensions[1] >= 2);
        }

        /// <summary>
        /// Updates the specified som. The som is passed as an out parameter so you are free to initialize some major parts here in Update (e. g. a calculation) rather than in CalculateDisplay or BuildDisplayList. However, if rendering time does not suffer significantly when implemented in BuildDisplayList, try to leave as much as possible unchanged since major parts might then be re-calculated each time a change occurs
        /// </summary>
        public override void Update(nBL.ISnapShot snapShot)
        {
            if (snapShot == null) return;

            // fill combobox if necessary
            if (cmbComponent.Items.Count == 0)
            {
                DataTable pool = snapShot.StandardPool;
                foreach (DataColumn column in pool.Columns)
                {
                    cmbComponent.Items.Add(column.Caption);
                }
            }

            // The mesh and the map geometry are built only once per model. Later updates reuse
            // them until Reset disposes the mesh.
            if (mesh == null)
            {
                // get som topology
                ITopology topology = snapShot.Som.Topology;

                // determine cyclic directions
                isCyclic = (bool[])topology.IsCyclic.Clone();
                mapSize = new Size(topology.Dimensions[0], topology.Dimensions[1]);

                // update button text
                UpdateBtnMultiple();

                // calc mesh size
                float widthPerDim = 20.0f / mapSize.Width;
                // Mesh extent comes from three corner neurons: the first, the last of row 0, and
                // the last overall. Width is first to end of row 0; height is end of row 0 to the
                // last neuron.
                double[] start = topology.GetLocation(0);
                double[] px = topology.GetLocation(topology.Dimensions[0] - 1);
                double[] py = topology.GetLocation(topology.NumNeurons - 1);
                float sx = (float)(px[0] - start[0]);
                float sy = (float)(py[1] - px[1]);
                // One extra cell pitch is added per axis, so a tiled copy starts one step past the
                // last node, not on it. Example: 10 columns with nodes 0..9 give sx 9, then 9 +
                // 1 = 10, which times 20/10 gives a width of 20.
                sx += sx / (mapSize.Width - 1);
                sy += sy / (mapSize.Height - 1);
                meshSize = new SizeF(widthPerDim * sx, widthPerDim * sy);

                // create mesh altogether
                mesh = meshCreator.CreateMatrixMesh(device, topology);
            }

            // Must run before base.Update, so that the label resources exist before any drawing,
            // and so the snapshot is stored for the button handlers that call Update(snapShot).
            UpdateNavigation(snapShot);

            base.Update(snapShot);
        }

        /// <summary>
        /// Draws the display.
        /// </summary>
        public override void DrawDisplay()
        {
            // return if device is not initialized
            if (device == null) return;

            // Errors while drawing, such as a lost device, are logged and the frame is skipped, so
            // a paint event never throws.
            try
            {
                // clear the backbuffer to the local color
                device.Clear(Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer, backColor, 1.0f, 0);

                // Begin the scene
                device.BeginScene();

                // Setup the world, view, and projection matrices
                SetupTransformMatrices();

                // render models
                if (mesh != null)
                {
                    RenderMesh();
                }

                // Labels are drawn after the mesh within the same scene, so they overlay it.
                if (showLabels)
                {
                    RenderLabels();
                }

                // End the scene
                device.EndScene();

                // show visualization
                device.Present();
            }
            catch (Exception ex)
            {
                Context.ErrorLog.WriteLine("An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Calculates the display and writes results in global datasets.
        /// </summary>
        public override void CalculateDisplay(nBL.ISnapShot snapShot)
        {
            // skip if there's no one to calculate
            if (mesh == null) return;

            nSom.ISom som = snapShot.Som;
            ITopology topo = som.Topology;
            int numNeurons = som.NumNeurons;

            // Collected per winner but not read again in this method.
            int[] winners = new int[som.Winners.Count];
            for (int i = 0; i < winners.Length; i++)
                winners[i] = som.Winners[i].Neuron;

            // get values
            float minimum, maximum;
            float[] values = CalcCompMatrix(som, out minimum, out maximum);

            // set vertex info
            Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] vertices =
                new Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[numNeurons];

            float widthPerDim = 20.0f / mapSize.Width;
            // In 2D all vertices lie at Z 0. In 3D the height is up to 2 units toward the camera,
            // since the camera sits at negative Z.
            float factor = is3D ? 2.0f : 0.0f;
            for (int i = 0; i < numNeurons; i++)
            {
                // Values are normalized to 0..1 for the color scale and the height. When all
                // values are equal, the division would be by zero, so every node gets 0 instead.
                float value = minimum == maximum ?
                    0 : (values[i] - minimum) / (maximum - minimum);
                Color col = colorScale.GetColorForValue(value);

                double[] pos = topo.GetLocation(i);
                vertices[i].X = (float)pos[0] * widthPerDim;
                // Map Y is negated so that row indices grow downward on screen, matching the
                // translations in RenderMesh.
                vertices[i].Y = (float)-pos[1] * widthPerDim;
                vertices[i].Z = -value * factor;
                vertices[i].Color = col.ToArgb();
            }
            if (mesh != null)
                mesh.SetVertexBufferData(vertices, Microsoft.DirectX.Direct3D.LockFlags.None);

            // create list of winner labels to draw
            Hashtable strings = new Hashtable();
            int nameColumn = snapShot.NameColumn;
            for (int i = 0; i < som.Winners.Count; i++)
            {
                int winner = som.Winners[i].Neuron;
                nDX.Vector4 winLocation = new nDX.Vector4(vertices[winner].X, vertices[winner].Y, vertices[winner].Z, 1.0f);
                // Label text is taken from the data row with the same index as the winner, so
                // som.Winners must be in DataPool row order. If two rows have equal names, the
                // later row's position replaces the earlier one in the table.
                string str = snapShot.DataPool.Rows[i][nameColumn].ToString();
                strings[str] = winLocation;
            }
            // The table is swapped in whole through the locked property, so RenderLabels never
            // sees a table half filled.
            this.LabelList = strings;
        }

        /// <summary>
        /// Called when a new model is loaded in the application.
        /// </summary>
        public override void Reset()
        {
            // clear combobox
            cmbComponent.Items.Clear();

            // set view title
            this.Text = Name;

            // free old mesh
            if (mesh != null)
            {
                mesh.Dispose();
                mesh = null;
                meshWorld = null;
            }

            // free old labels
            if (labels != null)
            {
                labels.Dispose();
                labels = null;
                // labelFont and texPoint are created together with labels in UpdateNavigation, so
                // checking labels alone is taken to cover all three.
                labelFont.Dispose();
                labelFont = null;
				texPoint.Dispose();
				texPoint = null;
			}

			// drop the old model's snapshot, which the button handlers would otherwise update with
			snapShot = null;

			// reset base class
			base.Reset();
		}

        /// <summary>
        /// Gets the name of this visualization.
        /// </summary>
        public override string Name
        {
            get { return NAME; }
        }

        /// <summary>
        /// Gets the unique id of the plugin.
        /// </summary>
        public override string Id
        {
            get { return ID; }
        }

        /// <summary>
        /// Initializes the rendering device.
        /// </summary>
        private void InitRenderDevice()
        {
            // define presentation parameters
            Microsoft.DirectX.Direct3D.PresentParameters mPresent = new Microsoft.DirectX.Direct3D.PresentParameters();
            mPresent.Windowed = true;
            // Copy swap keeps the back buffer after Present, which the screenshot button reads
            // back.
            mPresent.SwapEffect = Microsoft.DirectX.Direct3D.SwapEffect.Copy;
            mPresent.EnableAutoDepthStencil = true;
            mPresent.AutoDepthStencilFormat = Microsoft.DirectX.Direct3D.DepthFormat.D16;

            // create device - use the callback to optimze it
            this.device = Context.CreateDevice(pnlDisplay, mPresent);

            // something went wrong :(
            if (device == null) return;

            // bind event handler
            device.DeviceReset += new EventHandler(device_DeviceReset);
            // Called once directly, because the render states must also hold for the first frame,
            // not only after a device reset.
            device_DeviceReset(device, new EventArgs());
        }

        /// <summary>
        /// Calculates the comp matrix.
        /// </summary>
        /// <param name="som">The som.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <returns></returns>
        private float[] CalcCompMatrix(nSom.ISom som, out float minimum, out float maximum)
        {
            // construct empty values
            if (cmbComponent.SelectedIndex == -1)
            {
                minimum = 0.0f;
                maximum = 1.0f;
                return new float[som.NumNeurons];
            }

            // construct values
            float[] result = new float[som.NumNeurons];
            // min and max start at the opposite ends of the range, so the first value sets both.
            double min = double.MaxValue;
            double max = double.MinValue;

            int idx = cmbComponent.SelectedIndex;
            for (int i = 0; i < som.NumNeurons; i++)
            {
                double val = som[i, idx];
                if (val > max) max = val;
                if (val < min) min = val;
                result[i] = (float)val;
            }

            // lets calculate the matrix
            minimum = (float)min;
            maximum = (float)max;
            return result;
        }

        /// <summary>
        /// Renders the mesh.
        /// </summary>
        private void RenderMesh()
        {
            // Tile placements are cached until meshWorld is cleared, which happens in Reset and
            // when the tiling toggle changes.
            if (this.meshWorld == null)
            {
                // multiple meshes
                if (drawMultiple)
                {
                    // 2x2
                    if (isCyclic[0] && isCyclic[1])
                    {
                        // A map that wraps both ways is drawn as 2x2 copies, offset so the group
                        // is centered on the origin: the copies span -Width..+Width and
                        // -Height..+Height.
                        this.meshWorld = new nDX.Matrix[4];
                        this.meshWorld[0] = nDX.Matrix.Translation(-meshSize.Width, meshSize.Height, 0);
                        this.meshWorld[1] = nDX.Matrix.Translation(0, meshSize.Height, 0);
                        this.meshWorld[2] = nDX.Matrix.Translation(-meshSize.Width, 0, 0);
                        this.meshWorld[3] = nDX.Matrix.Translation(0, 0, 0);
                    }

                    // 2x1
                    else if (isCyclic[0])
                    {
                        // Wrapping in X only gives two copies side by side; Y is offset by half
                        // the height so the row is centered vertically.
                        this.meshWorld = new nDX.Matrix[2];
                        this.meshWorld[0] = nDX.Matrix.Translation(-meshSize.Width, meshSize.Height / 2.0f, 0);
                        this.meshWorld[1] = nDX.Matrix.Translation(0, meshSize.Height / 2.0f, 0);
                    }

                    // 1x2
                    else if (isCyclic[1])
                    {
                        this.meshWorld = new nDX.Matrix[2];
                        this.meshWorld[0] = nDX.Matrix.Translation(meshSize.Width / -2.0f, meshSize.Height, 0);
                        this.meshWorld[1] = nDX.Matrix.Translation(meshSize.Width / -2.0f, 0, 0);
                    }

                    // in case both multiple flags are set but
                    // neither x- nor y-direction is cyclic
                    else
                    {
                        // This branch is reached if the tiling flag is still set on a map that
                        // does not wrap; the single centered placement is used, as when tiling is
                        // off.
                        this.meshWorld = new nDX.Matrix[1];
                        this.meshWorld[0] = nDX.Matrix.Translation(meshSize.Width / -2.0f, meshSize.Height / 2.0f, 0);
                    }
                }

                // single mesh
                else
                {
                    this.meshWorld = new nDX.Matrix[1];
                    this.meshWorld[0] = nDX.Matrix.Translation(meshSize.Width / -2.0f, meshSize.Height / 2.0f, 0);
                }
            }

            // The same mesh is drawn once per placement, with only the world matrix changing
            // between draws.
            foreach (nDX.Matrix world in meshWorld)
            {
                device.Transform.World = world;
                mesh.DrawSubset(0);
            }
        }

        /// <summary>
        /// Delegate definition
        /// </summary>
		private delegate void UpdateControls();

		/// <summary>
		/// Updates button.
		/// </summary>
        private void UpdateBtnMultiple()
        {
            // invoke if necessary
            if (InvokeRequired)
            {
                Invoke(new UpdateControls(UpdateBtnMultiple));
                return;
            }

            // set text
            bool cyclicX = isCyclic[0];
            bool cyclicY = isCyclic[1];
            if (cyclicX && cyclicY)
            {
                btnMultiple.Text = "2 x 2";
                btnMultiple.Enabled = true;
            }
            else if (cyclicX)
            {
                btnMultiple.Text = "2 x 1";
                btnMultiple.Enabled = true;
            }
            else if (cyclicY)
            {
                btnMultiple.Text = "1 x 2";
                btnMultiple.Enabled = true;
            }
            else
            {
                btnMultiple.Text = "1 x 1";
                btnMultiple.Checked = false;
                btnMultiple.Enabled = false;
                drawMultiple = false;
            }
        }

        #region Eventhandlers

        /// <summary>
        /// The device lives only while the view is visible. Hiding it disposes the device and
        /// resets, and the next Update rebuilds the mesh on the new device.
        /// </summary>
        private void ComponentMatrix_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // Init device
                InitRenderDevice();
            }
            else
            {
                // get rid of device
                if (device != null)
                {
                    device.Dispose();
                    device = null;
                }

                // release resources
                Reset();
            }
        }

        private void device_DeviceReset(object sender, EventArgs e)
        {
            // set fill/cull/lighting mode
            device.RenderState.FillMode = Microsoft.DirectX.Direct3D.FillMode.Solid;
            // Culling is off, so the grid stays visible from behind after the user rotates the
            // view.
            device.RenderState.CullMode = Microsoft.DirectX.Direct3D.Cull.None;
            device.RenderState.Lighting = false;
            device.RenderState.ZBufferEnable = true;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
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
            this.cmbComponent = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // pnlDisplay
            // 
            this.pnlDisplay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlDisplay.BackColor = System.Drawing.Color.White;
            this.pnlDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDisplay.Location = new System.Drawing.Point(8, 8);
            this.pnlDisplay.Name = "pnlDisplay";
            this.pnlDisplay.Size = new System.Drawing.Size(256, 256);
            this.pnlDisplay.TabIndex = 0;
            this.pnlDisplay.MouseWheel += new MouseEventHandler(pnlDisplay_MouseWheel);
            this.pnlDisplay.MouseDown += new MouseEventHandler(pnlDisplay_MouseDown);
            this.pnlDisplay.MouseMove += new MouseEventHandler(pnlDisplay_MouseMove);
            this.pnlDisplay.Paint += new PaintEventHandler(pnlDisplay_Paint);
            this.pnlDisplay.MouseUp += new MouseEventHandler(pnlDisplay_MouseUp);
            // 
            // btnBlackWhite
            // 
            this.btnBlackWhite.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnBlackWhite.Appearance = System.Windows.Forms.Appearance.Button;
            this.btnBlackWhite.Location = new System.Drawing.Point(270, 8);
            this.btnBlackWhite.Name = "btnBlackWhite";
            this.btnBlackWhite.Size = new System.Drawing.Size(50, 20);
            this.btnBlackWhite.TabIndex = 4;
            this.btnBlackWhite.Text = "SW";
            this.btnBlackWhite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(btnBlackWhite, "Umschalten zwischen Schwarzweiß und Farbe");
            this.btnBlackWhite.UseVisualStyleBackColor = true;
            this.btnBlackWhite.CheckedChanged += new EventHandler(btnBlackWhite_CheckedChanged);
            // 
            // btnScreenShot
            // 
            this.btnScreenShot.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnScreenShot.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnScreenShot.Location = new System.Drawing.Point(270, 244);
            this.btnScreenShot.Name = "btnScreenShot";
            this.btnScreenShot.Size = new System.Drawing.Size(50, 20);
            this.btnScreenShot.TabIndex = 5;
            this.btnScreenShot.Text = "Foto...";
            toolTip.SetToolTip(btnScreenShot, "Ein Bilschirmfoto abspeichern");
            this.btnScreenShot.UseVisualStyleBackColor = true;
            this.btnScreenShot.Click += new EventHandler(btnScreenShot_Click);
            // 
            // dlgScreenShot
            //
            this.dlgScreenShot.FileName = "Komponenten.jpg";
            this.dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
            this.dlgScreenShot.Title = "Bildschirmfoto speichern...";
            // 
            // btn3D
            // 
            this.btn3D.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btn3D.Appearance = System.Windows.Forms.Appearance.Button;
            this.btn3D.Location = new System.Drawing.Point(270, 60);
            this.btn3D.Name = "btn3D";
            this.btn3D.Size = new System.Drawing.Size(50, 20);
            this.btn3D.TabIndex = 6;
            this.btn3D.Text = "3D";
            this.btn3D.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(btn3D, "Umschalten zwischen zwei- und dreidimensionaler Ansicht");
            this.btn3D.UseVisualStyleBackColor = true;
            this.btn3D.CheckedChanged += new EventHandler(btn3D_CheckedChanged);
            // 
            // btnCenter
            // 
            this.btnCenter.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCenter.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCenter.Location = new System.Drawing.Point(270, 218);
            this.btnCenter.Name = "btnCenter";
            this.btnCenter.Size = new System.Drawing.Size(50, 20);
            this.btnCenter.TabIndex = 7;
            this.btnCenter.Text = "Zentr.";
            toolTip.SetToolTip(btnCenter, "Die Ansicht über der Karte zentrieren");
            this.btnCenter.UseVisualStyleBackColor = true;
            this.btnCenter.Click += new EventHandler(btnCenter_Click);
            // 
            // btnLabels
            // 
            this.btnLabels.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnLabels.Appearance = System.Windows.Forms.Appearance.Button;
            this.btnLabels.Location = new System.Drawing.Point(270, 34);
            this.btnLabels.Name = "btnLabels";
            this.btnLabels.Size = new System.Drawing.Size(50, 20);
            this.btnLabels.TabIndex = 8;
            this.btnLabels.Text = "Labels";
            this.btnLabels.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(btnLabels, "Beschriftungen der Karte anzeigen oder ausblenden");
            this.btnLabels.UseVisualStyleBackColor = true;
            this.btnLabels.CheckedChanged += new EventHandler(btnLabels_CheckedChanged);
            // 
            // btnMultiple
            // 
            this.btnMultiple.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnMultiple.Appearance = System.Windows.Forms.Appearance.Button;
            this.btnMultiple.Location = new System.Drawing.Point(270, 86);
            this.btnMultiple.Name = "btnMultiple";
            this.btnMultiple.Size = new System.Drawing.Size(50, 20);
            this.btnMultiple.TabIndex = 9;
            this.btnMultiple.Text = "2 x 2";
            this.btnMultiple.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(btnMultiple, "Umschalten zwischen einfacher und mehrfacher Darstellung");
            this.btnMultiple.UseVisualStyleBackColor = true;
            this.btnMultiple.CheckedChanged += new EventHandler(btnMultiple_CheckedChanged);
            // 
            // cmbComponent
            // 
            this.cmbComponent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cmbComponent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComponent.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cmbComponent.FormattingEnabled = true;
            this.cmbComponent.IntegralHeight = false;
            this.cmbComponent.ItemHeight = 13;
            this.cmbComponent.Location = new System.Drawing.Point(271, 112);
            this.cmbComponent.Name = "cmbComponent";
            this.cmbComponent.Size = new System.Drawing.Size(49, 21);
            this.cmbComponent.TabIndex = 10;
            toolTip.SetToolTip(cmbComponent, "Auswahl der dargestellten Komponente");
            this.cmbComponent.SelectedIndexChanged += new EventHandler(cmbComponent_SelectedIndexChanged);
            // 
            // ComponentMatrix
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(328, 270);
            this.Controls.Add(this.cmbComponent);
            this.Controls.Add(this.btnMultiple);
            this.Controls.Add(this.btnLabels);
            this.Controls.Add(this.btnCenter);
            this.Controls.Add(this.btn3D);
            this.Controls.Add(this.btnScreenShot);
            this.Controls.Add(this.btnBlackWhite);
            this.Controls.Add(this.pnlDisplay);
            this.VisibleChanged += new EventHandler(ComponentMatrix_VisibleChanged);
            this.ResumeLayout(false);
		}

        #endregion

        #region Button and CheckBox-Eventhandlers

        /// <summary>
        /// Handles the Click event of the btnScreenShot control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnScreenShot_Click(object sender, EventArgs e)
        {
            // ask user
            if (dlgScreenShot.ShowDialog() != DialogResult.OK) return;

            // get file format
            Microsoft.DirectX.Direct3D.ImageFileFormat format;
            switch (dlgScreenShot.FilterIndex)
            {
                case 1: format = Microsoft.DirectX.Direct3D.ImageFileFormat.Jpg; break;
                case 2: format = Microsoft.DirectX.Direct3D.ImageFileFormat.Png; break;
                case 3: format = Microsoft.DirectX.Direct3D.ImageFileFormat.Bmp; break;
                default: format = Microsoft.DirectX.Direct3D.ImageFileFormat.Jpg; break;
            }

            // save
            Microsoft.DirectX.Direct3D.Surface backBuffer =
                device.GetBackBuffer(0, 0, Microsoft.DirectX.Direct3D.BackBufferType.Mono);
            // The format follows the chosen filter entry (1-based), not the file extension; an
            // unknown index falls back to JPEG.
            try { Microsoft.DirectX.Direct3D.SurfaceLoader.Save(dlgScreenShot.FileName, format, backBuffer); } finally { backBuffer.Dispose(); }
        }

        /// <summary>
        /// Handles the CheckedChanged event of the btnBlackWhite control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnBlackWhite_CheckedChanged(object sender, EventArgs e)
        {
            colorScale = btnBlackWhite.Checked ?
                ColorScale.BlackWhite : ColorScale.BlueGreenYellowOrangeRed;
            // A color change needs new vertex colors, so the display is recalculated through
            // Update, not just redrawn.
            Update(snapShot);
            DrawDisplay();
        }

        /// <summary>
        /// Handles the CheckedChanged event of the btn3D control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btn3D_CheckedChanged(object sender, EventArgs e)
        {
            is3D = btn3D.Checked;
            Update(snapShot);
            DrawDisplay();
        }

        /// <summary>
        /// Handles the CheckedChanged event of the btnLabels control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnLabels_CheckedChanged(object sender, EventArgs e)
        {
            showLabels = btnLabels.Checked;
            DrawDisplay();
        }

        /// <summary>
        /// Handles the CheckedChanged event of the btnMultiple control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnMultiple_CheckedChanged(object sender, EventArgs e)
        {
            drawMultiple = btnMultiple.Checked;
            // Clearing meshWorld makes RenderMesh rebuild the tile placements for the new mode.
            meshWorld = null;
            Update(snapShot);
            DrawDisplay();
        }

        /// <summary>
        /// Handles the Click event of the btnCenter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnCenter_Click(object sender, EventArgs e)
        {
            CenterView();
            DrawDisplay();
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the cmbComponent control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cmbComponent_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // Assumes sender is the combo box and that an item is selected; clearing the items in
            // Reset raises no selection change.
            this.Text = Name + " - " + cmb.SelectedItem.ToString();
            Update(snapShot);
            DrawDisplay();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Initializes the navigation.
        /// </summary>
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

            // load cursor
            try
            {
                // The path is relative to the working directory. If the cursor cannot be loaded,
                // rotation still works with the default cursor.
                rotateCursor = new Cursor("resources\\Rotate.cur");
            }
            catch (Exception ex)
            {
                Context.ErrorLog.WriteLine(
                    "An external cursor could not be loaded.\r\nMessage: {0}\r\nTrace: {1}",
                    ex.Message, ex.StackTrace);
                rotateCursor = null;
            }

            // just to be safe
            CenterView();
        }

        /// <summary>
        /// Updates the navigation.
        /// </summary>
        /// <param name="snapShot">The snap shot.</param>
        private void UpdateNavigation(nBL.ISnapShot snapShot)
        {
            // init labels
            if (labels == null)
            {
                labels = new Microsoft.DirectX.Direct3D.Sprite(device);
                labelFont = meshCreator.GetLabelFont(device);
                texPoint = meshCreator.CreatePointTexture(device);
            }

            this.snapShot = snapShot;
        }

        /// <summary>
        /// Setups the transform matrices.
        /// </summary>
        private void SetupTransformMatrices()
        {
            // calculate aspect ratio
            float fWidth = pnlDisplay.Width;
            float fHeight = pnlDisplay.Height;
            // Guards against a division by zero while the panel is collapsed to zero size.
            float fAspect = fWidth == 0 || fHeight == 0 ? 1 : fWidth / fHeight;

            // define view matrix
            nDX.Matrix viewMatrix = nDX.Matrix.LookAtLH(camPos, camTarget, camY);

            // define projection matrix
            nDX.Matrix projMatrix = nDX.Matrix.PerspectiveFovLH((float)(Math.PI / 4), fAspect, 1.0f, 100.0f);

            // set up world matrix here since it never changes from now on
            device.Transform.World = nDX.Matrix.Identity;
            device.Transform.View = viewMatrix;
            device.Transform.Projection = projMatrix;

            // precalc our very own transformation matrix
            matrix = viewMatrix * projMatrix;
        }

        /// <summary>
        /// restores the orthogonal character that might get lost due to rounding errors
        /// </summary>
        private void NormalizeCamera()
        {
            nDX.Vector3 viewDir = camTarget - camPos;

            // normalize Y
            camY = nDX.Vector3.Cross(camX, viewDir);
            camY *= -1.0f / camY.Length();

            // normalize X
            camX = nDX.Vector3.Cross(camY, viewDir);
            camX *= 1.0f / camX.Length();
        }

        /// <summary>
        /// Renders the labels.
        /// </summary>
        private void RenderLabels()
        {
            if (labels == null) return;

            labels.Begin(Microsoft.DirectX.Direct3D.SpriteFlags.AlphaBlend | Microsoft.DirectX.Direct3D.SpriteFlags.SortTexture);
            Hashtable strings = this.LabelList;

            foreach (nDX.Matrix world in meshWorld)
            {

                foreach (DictionaryEntry entry in strings)
                {
                    string text = (string)entry.Key;
                    nDX.Vector4 pos = (nDX.Vector4)entry.Value;

                    // Each label is drawn once per tile, using the same placements as the mesh.
                    pos = Multiply(pos, world);
                    Point p2D = TransformCoords(pos);
                    // Point.Empty marks a point behind the camera, which is skipped. A label that
                    // projects exactly onto (0,0) is skipped as well.
                    if (!p2D.IsEmpty)
                    {
                        DrawLabel(text, p2D);
                    }
                }
            }
            labels.End();
        }

        /// <summary>
        /// Draws a label, origin at botoom left corner.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="pos">The pos.</param>
        private void DrawLabel(string text, Point pos)
        {
            Rectangle label;

            // point marking the location
            labels.Draw2D(texPoint, PointF.Empty, 0.0f, new PointF(pos.X - 2.0f, pos.Y - 2.0f), Color.White);

            Color frontCol = meshCreator.FrontColor;
            Color backCol = meshCreator.BackColor;

            // draw text with shadow
            label = labelFont.MeasureString(
                labels,
                text,
                Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip,
                frontCol);
            // Four dark copies offset by one pixel in each direction form an outline; the light
            // copy at the center offset is drawn last, on top.
            label.Location = new Point(pos.X + 7, pos.Y - 6);
            labelFont.DrawText(labels, text, label, Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, backCol);
            label.Location = new Point(pos.X + 6, pos.Y - 5);
            labelFont.DrawText(labels, text, label, Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, backCol);
            label.Location = new Point(pos.X + 8, pos.Y - 5);
            labelFont.DrawText(labels, text, label, Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, backCol);
            label.Location = new Point(pos.X + 7, pos.Y - 4);
            labelFont.DrawText(labels, text, label, Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, backCol);
            label.Location = new Point(pos.X + 7, pos.Y - 5);
            labelFont.DrawText(labels, text, label, Microsoft.DirectX.Direct3D.DrawTextFormat.NoClip, frontCol);
        }

        /// <summary>
        /// Centers the view.
        /// </summary>
        private void CenterView()
        {
            camPos = new nDX.Vector3(0.0f, 0.0f, -22.5f);
            camTarget = new nDX.Vector3(0.0f, 0.0f, 0.0f);
            camX = new nDX.Vector3(1.0f, 0.0f, 0.0f);
            camY = new nDX.Vector3(0.0f, 1.0f, 0.0f);
        }

        /// <summary>
        /// Transforms the 3D coordinates to 2D. In fact this is done in the vertex
        /// shader but hey, life is bad.
        /// </summary>
        /// <param name="vec">Coordinate.</param>
        /// <returns>2D-Coordinate</returns>
        private Point TransformCoords(nDX.Vector4 vec)
        {
            // do not trust W-Div
            nDX.Vector4 res = Multiply(vec, matrix);
            // Only points with positive clip Z are kept, so W is positive and the divide is taken
            // as well defined.
            if (res.Z <= 0.0f) return Point.Empty;

            // calculate
            float xClip = (res.X / res.W + 1.0f) / 2.0f;
            float yClip = (1.0f - res.Y / res.W) / 2.0f;

            // convert to window-coordinates
            int width = pnlDisplay.Width;
            int height = pnlDisplay.Height;

            return new Point()
            {
                X = (int)Math.Round(width * xClip),
                Y = (int)Math.Round(height * yClip)
            };
        }

        /// <summary>
        /// Multiplies the specified vec.
        /// </summary>
        /// <param name="vec">Vector.</param>
        /// <param name="mat">Matrix.</param>
        /// <returns></returns>
        private nDX.Vector4 Multiply(nDX.Vector4 vec, nDX.Matrix mat)
        {
            // Multiplies a row vector by the matrix, as Direct3D does, with W kept so that
            // translations apply.
            return new nDX.Vector4()
            {
                X = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41,
                Y = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42,
                Z = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43,
                W = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44
            };
        }

        /// <summary>
        /// Pnls the display_ paint.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void pnlDisplay_Paint(object sender, PaintEventArgs e)
        {
            DrawDisplay();
        }

        /// <summary>
        /// Pnls the display_ mouse down. Start scrolling or rotating
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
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
                    if (rotateCursor != null)
                    {
                        pnlDisplay.Cursor = rotateCursor;
                    }
                    break;

                default:
                    moving = false;
                    rotating = false;
                    break;
            }

            pnlDisplay.Focus();
            DrawDisplay();
        }

        /// <summary>
        /// Pnls the display_ mouse wheel.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void pnlDisplay_MouseWheel(object sender, MouseEventArgs e)
        {
            nDX.Vector3 viewDir = camTarget - camPos;
            nDX.Vector3 normDir = nDX.Vector3.Normalize(viewDir);
            // Each wheel notch moves the camera one unit along the view direction, toward the
            // target when scrolling forward.
            if (e.Delta < 0) normDir = -normDir;
            camPos += normDir;

            // ensure that camera does not get closer than 3 to target
            if (nDX.Vector3.Subtract(camTarget, camPos).LengthSq() < 9f)
            {
                // Clamps to exactly 3 units in front of the target, along the old direction, so
                // the camera never passes through the target.
                camPos = camTarget - 3f * nDX.Vector3.Normalize(viewDir);
            }

            DrawDisplay();
        }

        /// <summary>
        /// Pnls the display_ mouse up. Stop scrolling or rotating
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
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

        /// <summary>
        /// Pnls the display_ mouse move. Scrolling and/or rotating.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void pnlDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            if (!moving && !rotating) return;
            float dx = e.X - mousePos.X;
            float dy = e.Y - mousePos.Y;
            mousePos = new Point(e.X, e.Y);

            if (moving)
            {
                // convert into percentage of screen coords
                dx /= pnlDisplay.Width;
                dy /= pnlDisplay.Height;

                // calculate view range of camera
                nDX.Vector3 viewDir = camTarget - camPos;
                float length = viewDir.Length();
                nDX.Vector3 viewX = length * camX;
                nDX.Vector3 viewY = -length * camY;

                // change both target and position
                camPos -= dx * viewX + dy * viewY;
                camTarget -= dx * viewX + dy * viewY;
            }

            if (rotating)
            {
                // convert into angle
                float ax = (float)(Math.PI * dx / pnlDisplay.Width);
                float ay = (float)(Math.PI * dy / pnlDisplay.Height);

                // calculate target position relative to pos
                nDX.Vector3 posToTarget = camTarget - camPos;

                // construct rotation matices
                nDX.Matrix right = nDX.Matrix.RotationAxis(camY, ax);
                nDX.Matrix up = nDX.Matrix.RotationAxis(camX, ay);

                // rotate axis
                posToTarget.TransformCoordinate(right);
                posToTarget.TransformCoordinate(up);
                camX.TransformCoordinate(right);
                camY.TransformCoordinate(up);

                // transform camPos
                camPos = camTarget - posToTarget;

                // make sure we're still orthogonal since camX and camY were converted
                // so we could have lost the good camX/camY/posToTarget behaviour
                NormalizeCamera();
            }

            DrawDisplay();
        }

        #endregion
    }
}
