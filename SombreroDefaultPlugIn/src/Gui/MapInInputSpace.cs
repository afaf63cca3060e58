/*
 * Draws a trained self-organizing map and its training data inside the input space, in a Direct3D
 * view embedded in a Windows Forms panel. Each neuron's 2 or 3 weights place a vertex, the
 * topology's wire mesh joins these vertices, and every standard-pool row is drawn as a round
 * billboard sprite. The host calls Update to build the GPU resources, CalculateDisplay to fill the
 * vertex buffer, points and label positions, and DrawDisplay to render. The mouse pans, rotates
 * and zooms a camera around a target point, and the label table is shared through a reader/writer
 * lock. The device is created when the form becomes visible and is disposed, with everything built
 * on it, when it is hidden.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.Gui;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Sombrero.DefaultPlugIn.Gui
{
    public class MapInInputSpace : VisualizationBase
    {
        #region Fields

        private static readonly string NAME = "Karte im Eingaberaum";
        private static readonly string ID = "5F93245F-26FC-4e50-8C53-1B3358C4445A";

        /// <summary>
        /// Clear colour for each frame in DrawDisplay.
        /// </summary>
        private System.Drawing.Color backColor;
        /// <summary>
        /// Colour written into each mesh vertex. Update also checks it to pick the point sprite
        /// colour, so it must be either Blue or the black-and-white colour.
        /// </summary>
        private System.Drawing.Color lineColor;

        private Device device;
        private VertexBuffer vertexBuf;
        private IndexBuffer indexBuf;
        /// <summary>
        /// Number of line primitives in the index buffer, as returned by CreateWireMesh. RenderMesh
        /// passes it as the primitive count.
        /// </summary>
        private int numLines;
        /// <summary>
        /// Applied to label positions in RenderLabels. It is set to identity here and not changed
        /// anywhere else in this class.
        /// </summary>
        private Matrix world;
        private MeshCreator meshCreator;
        private Sprite sprites;
        private Texture texData;

        /// <summary>
        /// World positions of the standard-pool rows, rebuilt by CalculateDisplay and drawn as
        /// sprites by RenderData.
        /// </summary>
        private Vector3[] points;

        private CheckBox btnBlackWhite;
        private Button btnScreenShot;
        private SaveFileDialog dlgScreenShot;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
        private Button btnCenter;

        private CheckBox btnLabels;
        private Panel pnlDisplay;

        #endregion

        #region Navigation fields

        private Cursor rotateCursor;

        /// <summary>
        /// Camera position and look-at target. Panning moves both, while rotating and zooming move
        /// only camPos.
        /// </summary>
        private Vector3 camPos;
        private Vector3 camTarget;

        /// <summary>
        /// Camera right and up axes. They are kept perpendicular to the view direction and to each
        /// other by NormalizeCamera.
        /// </summary>
        private Vector3 camX;
        private Vector3 camY;

        /// <summary>
        /// Mouse position from the previous event, so MouseMove can work in deltas.
        /// </summary>
        private Point mousePos;
        private bool rotating;
        private bool moving;

        private bool showLabels;
        /// <summary>
        /// View times projection, cached by SetupTransformMatrices so TransformCoords can project
        /// label points without querying the device.
        /// </summary>
        private Matrix matrix;
        private Sprite labels;
        private Texture texPoint;
        private Microsoft.DirectX.Direct3D.Font labelFont;
        /// <summary>
        /// Last snapshot passed to Update, kept so the black-and-white toggle can run Update again.
        /// </summary>
        private ISnapShot snapShot;

        /// <summary>
        /// Maps label text to a homogeneous world position. Reads and writes go through the
        /// LabelList property, which takes labelListLock.
        /// </summary>
        private Hashtable labelList;
        private ReaderWriterLock labelListLock;

        #endregion

        #region Constructors

        public MapInInputSpace(IApplicationContext context) : base(context)
        {
            device = null;
            vertexBuf = null;
            indexBuf = null;
            numLines = 0;
            world = Matrix.Identity;
            meshCreator = MeshCreator.Instance;

            backColor = System.Drawing.Color.White;
            lineColor = System.Drawing.Color.Blue;

            points = null;

            // InitNavigation runs before InitializeComponent, so the camera, the lock and the
            // label table exist before any control event can fire.
            InitNavigation();
            InitializeComponent();
            this.Text = Name;
        }

        #endregion

        #region Implementation of IVisualization

        public override bool IsSupported(IVisualizationInfo info)
        {
            // A null info is treated as supported. Otherwise at most three input neurons and at
            // most three dimensions are accepted.
            if (info == null) return true;
            return (info.NumInputNeurons <= 3) && (!(info.NumDimensions > 3));
        }

        public override void Update(ISnapShot snapShot)
        {
            if (snapShot == null) return;

            // The wire mesh is built only while a buffer is missing. Reset clears both buffers, so
            // the mesh is rebuilt from the current topology after a reset or after the form is
            // hidden.
            if (vertexBuf == null || indexBuf == null)
            {
                ITopology topo = snapShot.Som.Topology;

                numLines = meshCreator.CreateWireMesh(device, topo,
                    out vertexBuf, out indexBuf);
            }

            if (sprites == null)
            {
                // This constant holds blue in its low byte, as the ARGB value of the blue lines, so
                // blue lines get matching point sprites. In black-and-white mode the sprites are
                // dark grey instead.
                uint colorValue = (uint)(lineColor == System.Drawing.Color.Blue ?
                    0x000000FF : 0x00404040);

                // c1 is fully opaque. c2, c3 and c4 carry alpha 0x80, 0x40 and 0x20, so the outer
                // ring fades out.
                System.Drawing.Color c1 = System.Drawing.Color.FromArgb(unchecked((int)0xFF000000) | (int)colorValue);
                System.Drawing.Color c2 = System.Drawing.Color.FromArgb(unchecked((int)0x80000000) | (int)colorValue);
                System.Drawing.Color c3 = System.Drawing.Color.FromArgb(0x40000000 | (int)colorValue);
                System.Drawing.Color c4 = System.Drawing.Color.FromArgb(0x20000000 | (int)colorValue);

                // Builds a 16x16 dot: a transparent background, an opaque core in rows 4 to 11
                // whose width grows toward the middle, and partly transparent pixels around the
                // rim to soften the edge.
                Bitmap bitmap = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        bitmap.SetPixel(x, y, System.Drawing.Color.Transparent);

                for (int i = 6; i <= 9; i++)
                {
                    bitmap.SetPixel(i, 4, c1);
                    bitmap.SetPixel(i, 11, c1);
                }

                for (int i = 5; i <= 10; i++)
                {
                    bitmap.SetPixel(i, 5, c1);
                    bitmap.SetPixel(i, 10, c1);
                }

                for (int i = 4; i <= 11; i++)
                {
                    bitmap.SetPixel(i, 6, c1);
                    bitmap.SetPixel(i, 7, c1);
                    bitmap.SetPixel(i, 8, c1);
                    bitmap.SetPixel(i, 9, c1);
                }

                bitmap.SetPixel(7, 3, c2);
                bitmap.SetPixel(8, 3, c2);
                bitmap.SetPixel(7, 12, c2);
                bitmap.SetPixel(8, 12, c2);
                bitmap.SetPixel(3, 7, c2);
                bitmap.SetPixel(3, 8, c2);
                bitmap.SetPixel(12, 7, c2);
                bitmap.SetPixel(12, 8, c2);

                bitmap.SetPixel(5, 4, c2);
                bitmap.SetPixel(10, 4, c2);
                bitmap.SetPixel(5, 11, c2);
                bitmap.SetPixel(10, 11, c2);
                bitmap.SetPixel(4, 5, c2);
                bitmap.SetPixel(4, 10, c2);
                bitmap.SetPixel(11, 5, c2);
                bitmap.SetPixel(11, 10, c2);

                bitmap.SetPixel(6, 3, c3);
                bitmap.SetPixel(9, 3, c3);
                bitmap.SetPixel(6, 12, c3);
                bitmap.SetPixel(9, 12, c3);
                bitmap.SetPixel(3, 6, c3);
                bitmap.SetPixel(3, 9, c3);
                bitmap.SetPixel(12, 6, c3);
                bitmap.SetPixel(12, 9, c3);

                bitmap.SetPixel(4, 4, c4);
                bitmap.SetPixel(11, 4, c4);
                bitmap.SetPixel(4, 11, c4);
                bitmap.SetPixel(11, 11, c4);

                // The texture and sprite are only rebuilt while sprites is null. The
                // black-and-white toggle disposes them and clears that field so the next Update
                // recreates them in the new colour.
                texData = new Texture(device, bitmap, Usage.None, Pool.Managed);
                bitmap.Dispose();
                sprites = new Sprite(device);
            }

            // UpdateNavigation creates the label resources and stores the snapshot. It runs after
            // the mesh and sprites are built, so all device resources exist before the first draw.
            UpdateNavigation(snapShot);
            base.Update(snapShot);
        }

        public override void DrawDisplay()
        {
            // Until the device exists, or after it has been disposed on hide, there is nothing to
            // draw.
            if (device == null) return;

            try
            {
                // Clears colour and depth together, with depth set to 1.0, the far end of the
                // range, so each frame's depth test starts fresh.
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);

                device.BeginScene();

                // The transforms must be set first: RenderData reads device.Transform for its
                // sprites, and RenderLabels uses the cached matrix. Labels are drawn last so they
                // lie over the mesh and points.
                SetupTransformMatrices();
                RenderMesh();
                RenderData();

                if (showLabels)
                    RenderLabels();

                device.EndScene();
                device.Present();
            }
            catch (Exception exc)
            {
                // Drawing errors are logged and not rethrown, so a failed frame leaves the form
                // running.
                this.Context.ErrorLog.WriteLine(
                    "An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}",
                    exc.Message, exc.StackTrace);
            }
        }

        public override void CalculateDisplay(ISnapShot snapShot)
        {
            // Before Update has created the mesh there is no buffer to fill, so the call does
            // nothing.
            if (vertexBuf == null)
                return;

            ISom som = snapShot.Som;
            int numNeurons = som.NumNeurons;
            CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[numNeurons];

            // Only 2 and 3 inputs are handled. For any other count the switch does nothing, so
            // verts stay zeroed at the origin and points keeps its previous value.
            switch (som.NumInputNeurons)
            {
                case 2:
                    for (int i = 0; i < numNeurons; i++)
                    {
                        // A weight w in 0..1 maps to the 10-unit square -5..5. X uses w*10-5 and Y
                        // uses 5-w*10, so Y grows downward. For example, the weights (0.25, 0.8)
                        // give (-2.5, -3).
                        verts[i].X = (float)som[i, 0] * 10f - 5f;
                        verts[i].Y = 5f - (float)som[i, 1] * 10f;
                        verts[i].Z = 0f;
                        verts[i].Color = lineColor.ToArgb();
                    }

                    // Each row's first columns are copied into values, so the pool's leading
                    // columns must hold the 2 input values as doubles. CopyTo throws if a row has
                    // more items than values can hold.
                    DataTable pool = snapShot.StandardPool;
                    Vector3[] pointsTemp = new Vector3[pool.Rows.Count];

                    double[] values = new double[2];

                    for (int i = 0; i < pointsTemp.Length; i++)
                    {
                        pool.Rows[i].ItemArray.CopyTo(values, 0);
                        pointsTemp[i] = new Vector3(
                            (float)values[0] * 10f - 5f,
                            5f - (float)values[1] * 10f,
                            0f);
                    }

                    // points is replaced with the finished array in one assignment, so RenderData
                    // sees either the old set or the new set.
                    points = pointsTemp;
                    break;
                case 3:
                    for (int i = 0; i < numNeurons; i++)
                    {
                        verts[i].X = (float)som[i, 0] * 10f - 5f;
                        verts[i].Y = 5f - (float)som[i, 1] * 10f;
                        // The third weight becomes depth with the same 5-w*10 mapping as Y.
                        verts[i].Z = 5f - (float)som[i, 2] * 10f;
                        verts[i].Color = lineColor.ToArgb();
                    }

                    pool = snapShot.StandardPool;
                    pointsTemp = new Vector3[pool.Rows.Count];

                    values = new double[3];

                    for (int i = 0; i < pointsTemp.Length; i++)
                    {
                        pool.Rows[i].ItemArray.CopyTo(values, 0);
                        pointsTemp[i] = new Vector3(
                            (float)values[0] * 10f - 5f,
                            5f - (float)values[1] * 10f,
                            5f - (float)values[2] * 10f);
                    }

                    points = pointsTemp;

                    break;
            }

            if (vertexBuf != null)
                vertexBuf.SetData(verts, 0, LockFlags.None);

            // The label table is keyed by name, so when two winners share a name the later one
            // overwrites the earlier.
            Hashtable list = new Hashtable();

            int col = snapShot.NameColumn;

            for (int i = 0; i < som.Winners.Count; i++)
            {
                int winner = som.Winners[i].Neuron;

                // W = 1 makes this a homogeneous point, so the translation rows of the view and
                // projection matrices apply when TransformCoords projects it.
                Vector4 point = new Vector4(
                    verts[winner].X,
                    verts[winner].Y,
                    verts[winner].Z,
                    1f);

                // Winner i is paired with row i of DataPool, and the name is read from the column
                // given by NameColumn.
                string name = snapShot.DataPool.Rows[i][col].ToString();

                list[name] = point;
            }

            // The new table is published through the locked setter and replaces the old table as a
            // whole.
            this.LabelList = list;
        }

        public override void Reset()
        {
            // Every resource is disposed and set to null, so the null checks in Update and
            // UpdateNavigation rebuild them on the next Update.
            if (vertexBuf != null)
            {
                vertexBuf.Dispose();
                vertexBuf = null;
            }

            if (indexBuf != null)
            {
                indexBuf.Dispose();
                indexBuf = null;
            }

            if (sprites != null)
            {
                sprites.Dispose();
                sprites = null;
                // texData is created together with sprites, so it is released under the same
                // check.
                texData.Dispose();
                texData = null;
            }

            if (labels != null)
            {
                labels.Dispose();
                labels = null;
                // labelFont and texPoint are created together with labels in UpdateNavigation and
                // are released with it.
                labelFont.Dispose();
                labelFont = null;
                texPoint.Dispose();
                texPoint = null;
            }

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

        #region Private methods

        private void InitRenderDevice()
        {
            // The device draws into a window with a 16-bit depth buffer created automatically. The
            // Discard swap effect leaves back-buffer contents undefined after Present.
            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            pp.AutoDepthStencilFormat = DepthFormat.D16;
            pp.EnableAutoDepthStencil = true;

            device = this.Context.CreateDevice(pnlDisplay, pp);

            // The context may return no device. In that case nothing is subscribed, and
            // DrawDisplay does nothing while device is null.
            if (device == null) return;

            device.DeviceReset +=
                new EventHandler(device_DeviceReset);
            // The handler is called once by hand so the render states apply now as well as after
            // every later device reset.
            device_DeviceReset(device, new EventArgs());
        }

        private void RenderMesh()
        {
            if (vertexBuf == null || indexBuf == null) return;

            try
            {
                // The vertex count comes from the buffer's byte size divided by the vertex stride,
                // so it follows whatever size the mesh creator allocated.
                int numVertices =
                    vertexBuf.SizeInBytes / CustomVertex.PositionColored.StrideSize;

                device.Indices = indexBuf;
                device.SetStreamSource(0, vertexBuf, 0);
                device.VertexFormat = CustomVertex.PositionColored.Format;

                // As a LineList, each of the numLines primitives uses two consecutive indices.
                device.DrawIndexedPrimitives(PrimitiveType.LineList,
                    0, 0, numVertices, 0, numLines);
            }
            catch (Exception exc)
            {
                this.Context.ErrorLog.WriteLine(
                    "Error while drawing primitives!\r\nMessage: {0}\r\nTrace: {1}",
                    exc.Message, exc.StackTrace);
            }
        }

        private void RenderData()
        {
            // Nothing is drawn until CalculateDisplay has produced points and Update has created
            // the sprite.
            if (points == null || sprites == null)
                return;

            // The sprite takes the same world and view transforms as the mesh, so billboards sit
            // at the same 3D positions as the lines.
            sprites.SetWorldViewLH(device.Transform.World, device.Transform.View);

            sprites.Begin(SpriteFlags.Billboard | SpriteFlags.AlphaBlend | SpriteFlags.SortTexture | SpriteFlags.SortDepthFrontToBack);

            // Scaling the 16-pixel texture by 1/32 makes each dot 0.5 world units wide. The centre
            // (8,8) puts the middle of the texture on the data point.
            float size = 1f / 32f;

            Matrix transScale = Matrix.Scaling(size, size, 1f);

            Vector3 center = new Vector3(8f, 8f, 0f);

            foreach (Vector3 v in points)
            {
                sprites.Transform = transScale *
                    Matrix.Translation(v);

                // A colour of -1 is opaque white, so the texture is drawn without tint.
                sprites.Draw(texData, center, Vector3.Empty, -1);
            }

            sprites.End();
        }

        private void MapInInputSpace_VisibleChanged(object sender, EventArgs e)
        {
            // Showing the form creates a new device. Hiding it disposes the device, then Reset
            // frees the buffers, sprites and textures that were bound to that device.
            if (this.Visible == true)
            {
                InitRenderDevice();
            }
            else
            {
                if (device != null)
                {
                    device.Dispose();
                    device = null;
                }

                this.Reset();
            }
        }

        private void device_DeviceReset(object sender, EventArgs e)
        {
            // Render states are lost when a device resets, so they are set here. Lighting is off
            // because vertices carry their own colours, and the z-buffer keeps lines behind points
            // hidden correctly in 3D.
            device.RenderState.FillMode = FillMode.WireFrame;
            device.RenderState.CullMode = Cull.CounterClockwise;
            device.RenderState.Lighting = false;
            device.RenderState.ZBufferEnable = true;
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
            this.btnBlackWhite.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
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
            this.btnScreenShot.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
            dlgScreenShot.FileName = "Eingaberaum.jpg";
            dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
            dlgScreenShot.Title = "Bildschirmfoto speichern...";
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
            // MapInInputSpace
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(328, 270);
            this.Controls.Add(this.btnLabels);
            this.Controls.Add(this.btnCenter);
            this.Controls.Add(this.btnScreenShot);
            this.Controls.Add(this.btnBlackWhite);
            this.Controls.Add(this.pnlDisplay);
            this.VisibleChanged += new System.EventHandler(this.MapInInputSpace_VisibleChanged);
            this.ResumeLayout(false);

        }
        
        private Hashtable LabelList
        {
            get
            {
                Hashtable list = null;

                try
                {
                    // The lock waits up to 100 ms. On timeout ReaderWriterLock throws
                    // ApplicationException, which is caught below, and the getter then returns
                    // null.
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
                catch (ApplicationException exc)
                {
                    this.Context.ErrorLog.WriteLine(
                        "A timeout occured while trying to read from MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}",
                        exc.Message, exc.StackTrace);
                }

                return list;
            }
            set
            {
                try
                {
                    // If the writer lock times out, the new table is dropped and the previous
                    // table stays in place.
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
                catch (ApplicationException exc)
                {
                    this.Context.ErrorLog.WriteLine(
                        "A timeout occured while trying to write to MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}",
                        exc.Message, exc.StackTrace);
                }
            }
        }
        
        #endregion

        #region Navigation methods

        private void InitNavigation()
        {
            mousePos = Point.Empty;
            rotating = false;
            moving = false;
            showLabels = false;

            // The lock and the table are created here, before any Update, so the LabelList
            // accessors always have a lock to take.
            labelList = new Hashtable();
            labelListLock = new ReaderWriterLock();
            snapShot = null;

            try
            {
                // The path is relative, so it resolves against the process's current directory. On
                // failure rotateCursor stays null and the right-drag keeps the default cursor.
                rotateCursor = new Cursor("resources\\Rotate.cur");
            }
            catch (Exception e)
            {
                this.Context.ErrorLog.WriteLine(
                    "An external cursor could not be loaded. Trace: {0}", e.StackTrace);

                rotateCursor = null;
            }

            CenterView();
        }

        private void UpdateNavigation(ISnapShot snapShot)
        {
            // The label sprite, font and marker texture are created once per device and freed
            // together in Reset.
            if (labels == null)
            {
                labels = new Sprite(device);
                labelFont = meshCreator.GetLabelFont(device);
                texPoint = meshCreator.CreatePointTexture(device);
            }
            
            this.snapShot = snapShot;
        }

        private void SetupTransformMatrices()
        {
            float width = pnlDisplay.Width;
            float height = pnlDisplay.Height;
            // A zero-sized panel, for example while minimized, falls back to an aspect ratio of 1
            // instead of dividing by zero.
            float aspectRatio = (width == 0f || height == 0f) ? 1f : (width / height);

            Matrix viewMatrix = Matrix.LookAtLH(camPos, camTarget, camY);

            // A 45-degree vertical field of view, with a near plane at 1 and a far plane at 100.
            // From the default distance of 22.5, half the view height is about 22.5*tan(22.5°) ≈
            // 9.3, so the 10-unit square fills roughly half of it.
            Matrix projMatrix = Matrix.PerspectiveFovLH(
                (float)(Math.PI / 4),
                aspectRatio, 1f, 100f);

            device.Transform.World = Matrix.Identity;
            device.Transform.View = viewMatrix;
            device.Transform.Projection = projMatrix;

            // Row-vector order: view first, then projection, matching Multiply and the DirectX
            // convention.
            matrix = viewMatrix * projMatrix;
        }

        private void NormalizeCamera()
        {
            // Rotation is applied to camX and camY separately, so they drift. This rebuilds camY
            // perpendicular to camX and the view direction, then camX perpendicular to camY and
            // the view direction, and normalizes both.
            Vector3 viewDir = camTarget - camPos;

            camY = Vector3.Cross(camX, viewDir);
            camY *= (-1f / camY.Length());
            camX = Vector3.Cross(camY, viewDir);
            camX *= (1f / camX.Length());
        }

        private void RenderLabels()
        {
            if (labels == null)
                return;

            labels.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortTexture);

            // The table is read once through the lock, then iterated without holding it. The
            // setter swaps in new tables and does not change existing ones.
            Hashtable list = LabelList;

            foreach (DictionaryEntry entry in list)
            {
                string label = (string)entry.Key;
                Vector4 point = (Vector4)entry.Value;

                point = Multiply(point, world);
                Point pos = TransformCoords(point);

                // TransformCoords returns Point.Empty for points at or in front of the near plane.
                // A label landing exactly on pixel (0,0) is skipped as well.
                if (!pos.IsEmpty)
                {
                    DrawLabel(label, pos);
                }
            }

            labels.End();
        }

        /// <summary>
        /// The four offset copies in the background colour make an outline. The foreground copy is
        /// drawn last, at the centre offset (7,-5) from pos.
        /// </summary>
        private void DrawLabel(string text, System.Drawing.Point pos)
        {
            // Draws the point marker from the top-left of texPoint, offset by (-2,-2) from the
            // projected position.
            labels.Draw2D(texPoint, PointF.Empty, 0f,
                new PointF(pos.X - 2, pos.Y - 2), System.Drawing.Color.White);

            System.Drawing.Color front = meshCreator.FrontColor;
            System.Drawing.Color back = meshCreator.BackColor;

            // The text is measured once, and the same rectangle is moved for all five draws. The
            // background copies sit one pixel up, left, right and down from the foreground
            // position.
            Rectangle rect = labelFont.MeasureString(labels, text,
                DrawTextFormat.NoClip, front);

            rect.Location = new Point(pos.X + 7, pos.Y - 6);
            labelFont.DrawText(labels, text, rect,
                DrawTextFormat.NoClip, back);

            rect.Location = new Point(pos.X + 6, pos.Y - 5);
            labelFont.DrawText(labels, text, rect,
                DrawTextFormat.NoClip, back);

            rect.Location = new Point(pos.X + 8, pos.Y - 5);
            labelFont.DrawText(labels, text, rect,
                DrawTextFormat.NoClip, back);

            rect.Location = new Point(pos.X + 7, pos.Y - 4);
            labelFont.DrawText(labels, text, rect,
                DrawTextFormat.NoClip, back);

            rect.Location = new Point(pos.X + 7, pos.Y - 5);
            labelFont.DrawText(labels, text, rect,
                DrawTextFormat.NoClip, front);
        }

        private void CenterView()
        {
            // The camera sits 22.5 units in front of the map on the -Z axis, looking at the origin
            // with X to the right and Y up.
            camPos = new Vector3(0f, 0f, -22.5f);
            camTarget = new Vector3(0f, 0f, 0f);

            camX = new Vector3(1f, 0f, 0f);
            camY = new Vector3(0f, 1f, 0f);
        }

        private Point TransformCoords(Vector4 vec)
        {
            Vector4 projected = Multiply(vec, matrix);

            // With near plane 1 and far plane 100, projected Z is (z-1)*100/99 for view depth z. Z
            // <= 0 therefore means the point is at or in front of the near plane.
            if (projected.Z <= 0f)
                return Point.Empty;

            // After dividing by W, X and Y lie in -1..1. They map to 0..1 with Y flipped, then
            // scale to pixels. For example, X/W = 0.5 on a 256-pixel panel gives (1.5/2)*256 =
            // 192.
            float x = (projected.X / projected.W + 1f) / 2f;
            float y = (1f - projected.Y / projected.W) / 2f;

            int width = pnlDisplay.Width;
            int height = pnlDisplay.Height;

            return new Point()
            {
                X = (int)(Math.Round(width * x)),
                Y = (int)(Math.Round(height * y))
            };
        }

        /// <summary>
        /// Multiplies a row vector by a matrix, keeping W so TransformCoords can do the perspective
        /// divide itself.
        /// </summary>
        private Vector4 Multiply(Vector4 vec, Matrix mat)
        {
            return new Vector4()
            {
                X = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41,
                Y = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42,
                Z = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43,
                W = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44
            };
        }

        #endregion

        #region GUI Event handlers

        private void pnlDisplay_Paint(object sender, PaintEventArgs e)
        {
            DrawDisplay();
        }

        private void pnlDisplay_MouseDown(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                // The left button pans the view and the right button rotates it. Any other button
                // cancels both modes.
                case MouseButtons.Left:
                    moving = true;
                    mousePos = new Point(e.X, e.Y);
                    break;
                case MouseButtons.Right:
                    rotating = true;
                    mousePos = new Point(e.X, e.Y);
                    if (rotateCursor != null) pnlDisplay.Cursor = rotateCursor;
                    break;
                default:
                    moving = false;
                    rotating = false;
                    break;
            }
            pnlDisplay.Focus();

            DrawDisplay();
        }

        private void pnlDisplay_MouseWheel(object sender, MouseEventArgs e)
        {
            Vector3 viewDir = camTarget - camPos;
            Vector3 direction = Vector3.Normalize(viewDir);
            // Wheel up moves the camera one unit toward the target, and wheel down moves it one
            // unit away.
            if (e.Delta < 0) direction = -direction;
            camPos += direction;
            // The camera is kept at least 3 units from the target. For example, at distance 3.5 a
            // forward step would leave 2.5, so the camera is placed back at 3 along the old view
            // direction. Moving away has no limit here, and the far plane of 100 clips what lies
            // beyond it.
            if (Vector3.Subtract(camTarget, camPos).LengthSq() < 3 * 3)
                camPos = camTarget - 3 * Vector3.Normalize(viewDir);

            DrawDisplay();
        }

        private void pnlDisplay_MouseUp(object sender, MouseEventArgs e)
        {
            // A button release that did not start a pan or rotation is ignored, and so is any
            // button other than left or right.
            if (!(moving || rotating))
                return;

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
            if (!(moving || rotating))
                return;

            float dx = e.X - mousePos.X;
            float dy = e.Y - mousePos.Y;

            mousePos = new Point(e.X, e.Y);

            if (moving)
            {
                // Pan distance scales with camera distance. For example, dragging 128 of 256
                // pixels at distance 22.5 moves camera and target by 0.5*22.5 = 11.25 units along
                // camX, which keeps the view direction unchanged.
                dx /= pnlDisplay.Width;
                dy /= pnlDisplay.Height;

                Vector3 viewDir = camTarget - camPos;
                float camLen = viewDir.Length();

                Vector3 camMoveX = camLen * camX;
                Vector3 camMoveY = -camLen * camY;
                camPos -= dx * camMoveX + dy * camMoveY;
                camTarget -= dx * camMoveX + dy * camMoveY;
            }

            if (rotating)
            {
                // A drag across the full panel width or height is π radians. For example, 128 of
                // 256 pixels gives π/2.
                dx = (float)(Math.PI * dx / pnlDisplay.Width);
                dy = (float)(Math.PI * dy / pnlDisplay.Height);

                Vector3 viewDir = camTarget - camPos;

                Matrix rotX = Matrix.RotationAxis(camX, dy);
                Matrix rotY = Matrix.RotationAxis(camY, dx);
                viewDir.TransformCoordinate(rotY);
                viewDir.TransformCoordinate(rotX);

                camX.TransformCoordinate(rotY);
                camY.TransformCoordinate(rotX);

                // The camera is placed at the target minus the rotated view direction, so it
                // orbits the target at a fixed distance.
                camPos = camTarget - viewDir;

                NormalizeCamera();
            }

            DrawDisplay();
        }

        private void btnScreenShot_Click(object sender, EventArgs e)
        {
            if (dlgScreenShot.ShowDialog() != DialogResult.OK)
                return;

            ImageFileFormat format;

            // FilterIndex is 1-based and follows the order of the Filter string: JPEG, PNG,
            // Bitmap.
            switch (dlgScreenShot.FilterIndex)
            {
                case 1: format = ImageFileFormat.Jpg; break;
                case 2: format = ImageFileFormat.Png; break;
                case 3: format = ImageFileFormat.Bmp; break;
                default: format = ImageFileFormat.Jpg; break;
            }

            // The back buffer is disposed after saving, also when Save throws.
            Surface back = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            try { SurfaceLoader.Save(dlgScreenShot.FileName, format, back); } finally { back.Dispose(); }
        }

        private void btnBlackWhite_CheckedChanged(object sender, EventArgs e)
        {
            // The new colour reaches mesh vertices only on the next CalculateDisplay. The sprites
            // are disposed here so that Update rebuilds the dot in the matching colour.
            this.lineColor = btnBlackWhite.Checked ? System.Drawing.Color.DarkGray : System.Drawing.Color.Blue;
            if (sprites != null)
            {
                sprites.Dispose();
                sprites = null;
                texData.Dispose();
                texData = null;
            }
            // Update returns at once if no snapshot has arrived yet. In that case the sprites are
            // built on the first real Update.
            Update(snapShot);
            DrawDisplay();
        }

        private void btnLabels_CheckedChanged(object sender, System.EventArgs e)
        {
            showLabels = btnLabels.Checked;
            DrawDisplay();
        }

        private void btnCenter_Click(object sender, System.EventArgs e)
        {
            // Restores the default camera from CenterView. Pan, rotation and zoom are all
            // discarded.
            CenterView();
            DrawDisplay();
        }

        #endregion
    }
}
