/*
 * Draws a 3D bar chart of each winning neuron's quantization error on the map grid, using Direct3D
 * inside a Windows Forms panel, with optional value labels and mouse-driven camera navigation.
 * CalculateDisplay turns a snapshot into a per-neuron error array and a label table and swaps both
 * in through reader/writer-locked properties, so drawing never sees a half-built result.
 * DrawDisplay then reads those to draw one scaled box per nonzero error, a grid of lines, and
 * projected 2D labels. Device-bound meshes, sprite, font and texture are created lazily in Update
 * and released by Reset when the control is hidden.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.Gui;
using Sombrero.PlugIn.DataAccess.Logging;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace Sombrero.DefaultPlugIn.Gui {
    /// <summary>
    /// Shows the quantization error of the winning neurons as a 3D bar chart.
    /// </summary>
    public class QErrorMatrix : VisualizationBase {
        /// <summary>
        /// InitNavigation runs before InitializeComponent and already needs Context for error
        /// logging, which the base constructor provides.
        /// </summary>
        public QErrorMatrix(IApplicationContext context) : base(context) {
            device                 = null;
            box                    = null;
            world                  = Matrix.Identity;
            meshCreator            = MeshCreator.Instance;

            backColor              = Color.White;

            lines                  = null;
            lineCount              = 0;
            width                  = 0;
            height                 = 0;
            maximum                = 0f;
            histo                  = null;
            histoLock              = new ReaderWriterLock();

            InitNavigation();
            InitializeComponent();

            Text = Name;
        }

        /// <summary>
        /// A null info is accepted; otherwise only maps with one or two dimensions are supported.
        /// </summary>
        public override bool IsSupported(IVisualizationInfo info) {
            if(info == null)
                return true;
            return (info.NumDimensions > 0 && info.NumDimensions < 3);
        }

        /// <summary>
        /// Device resources are created lazily on the first update after construction or Reset. The
        /// grid size is taken from the first snapshot and kept until Reset, so RenderBoxes and
        /// CalculateDisplay keep using it.
        /// </summary>
        public override void Update(ISnapShot snapShot) {
            if(null == box) {
                box                = meshCreator.CreateBox(device, unchecked((int)0xFFFF007F), unchecked((int)0xFF7F0000));
            }
            if(null == lines) {
                width  = snapShot.Som.Topology.Dimensions[0];
                height = snapShot.Som.Topology.Dimensions[1];

                int color = Color.Gray.ToArgb();
                lines     = meshCreator.CreateLineList(device, width, height, color);
                // Drawn as a LineList, so this count is the number of line segments handed to
                // DrawPrimitives. For a 10 x 8 map that is 20 segments.
                lineCount = width + height + 2;
            }

            UpdateNavigation(snapShot);
            base.Update(snapShot);
        }

        /// <summary>
        /// Called from the paint and all mouse and button handlers. Any rendering exception is
        /// logged instead of thrown, so a failed frame does not break the UI event.
        /// </summary>
        public override void DrawDisplay() {
            if(null == device) {
                return;
            }

            try {
                // clear the view
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);

                device.BeginScene();

                // Must come before RenderLabels, because it also refreshes the view-projection
                // matrix that TransformCoords uses for this frame.
                SetupTransformMatrices();

                RenderBoxes();

                if(showLabels) {
                    RenderLabels();
                }

                device.EndScene();
                device.Present();
            }
            catch(Exception exc) {
                Context.ErrorLog.WriteLine("An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}",
                                           exc.Message,
                                           exc.StackTrace);
            }
        }

        /// <summary>
        /// Builds the bar heights and labels for a snapshot. Slot n holds neuron n's error and the
        /// extra last slot holds this snapshot's largest error. Neurons that never win stay 0 and
        /// get no bar. If a neuron appears twice among the winners, the later entry wins.
        /// </summary>
        public override void CalculateDisplay(ISnapShot snapShot) {
            Sombrero.PlugIn.BusinessLogic.Som.ISom som = snapShot.Som;
            double[] histo      = new double[som.NumNeurons+1];
            double   currentMax = 0;

            for(int i = 0; i < som.Winners.Count; ++i){
                int neuron  = som.Winners[i].Neuron;
                histo[neuron] = som.Winners[i].QError;
                if(histo[neuron] > currentMax)
                    currentMax = histo[neuron];
            }
            // maximum only grows across snapshots until Reset, so bar heights are relative to the
            // largest error seen so far. For example, with errors 0.5 now and a maximum of 2 from
            // earlier, the bar is 3 * 0.25 = 0.75 units tall.
            if(currentMax > maximum)
                maximum = (float)currentMax;
            histo[som.NumNeurons] = currentMax;

            Histogram = histo;

            // create list of labels
            Hashtable labels = new Hashtable();
            // Same layout as RenderBoxes: the map spans 20 units in x. For width 10 and height 8,
            // each cell is 2 units and zerovec is (-10, 0, 8, 0). Its W of 0 keeps each label's W
            // at 1 for projection.
            float scalingFactor  = 20f / width;
            Vector4 zerovec = new Vector4(-10, 0, height / (float)width * 10f, 0);
            for(int i = 0; i < som.Winners.Count; ++i) {
                int neuron     = som.Winners[i].Neuron;
                double qerror  = histo[neuron];
                // posx is the column and posz the negated row, obtained by integer division.
                // Neuron 23 on a 10-wide map gives column 3 and row 2, which places it at x = 6 -
                // 10 = -4 and z = -4 + 8 = 4.
                float  posx    = neuron % width;
                float  posy    = 3 * (float)(qerror / maximum);
                float  posz    = -neuron / width;
                Vector4 v = new Vector4(posx * scalingFactor, posy, posz * scalingFactor, 1) + zerovec;
                // The key carries the neuron number so that equal errors on different neurons do
                // not collide. RenderLabels later shows only the part after the colon, for example
                // "0.500" from "23:0.500".
                string name = neuron + ":" + qerror.ToString("f3", NumberFormatInfo.InvariantInfo);
                labels[name] = v;
            }
            // A whole new table replaces the old one, so RenderLabels iterates either the previous
            // or the new set, never a mix.
            LabelList = labels;
        }

        /// <summary>
        /// Resets the visualization.
        /// </summary>
        public override void Reset() {
            // Releases everything created on the device so it can be disposed safely. Update
            // recreates these objects on the next snapshot.
            if(box != null) {
                box.Dispose();
                box = null;
            }
            if(lines != null) {
                lines.Dispose();
                lines = null;
            }
            // The sprite, label font and point texture are created together in UpdateNavigation,
            // so the sprite being non-null stands for all three.
            if(labels != null) {
                labels.Dispose();
                labels = null;
                labelFont.Dispose();
                labelFont = null;
                texPoint.Dispose();
                texPoint = null;
            }
            Histogram     = null;
            maximum       = 0f;

            base.Reset();
        }

        public override string Name {
            get { return NAME;}
        }

        /// <summary>
        /// Get the display key.
        /// </summary>
        public override string Id {
            get {
                return ID;
            }
        }

        private static readonly string NAME = "Q-Error-Diagramm";
        private static readonly string ID   = "68433545-05fb-45b5-8c1b-4b1bdeda1c51";

        /// <summary>
        /// Showing the control creates a new device and hiding it tears everything down. Reset must
        /// run before the device is disposed, because it releases meshes that belong to that
        /// device.
        /// </summary>
        private void QErrorMatrix_VisibleChanged(object sender, EventArgs e) {
            if(Visible) {
                InitRenderDevice();
            } else {
                Reset();

                if(device != null) {
                    device.Dispose();
                    device = null;
                }
            }
        }

        /// <summary>
        /// Event that is responsible to setup render states
        /// </summary>
        private void device_DeviceReset(object sender, EventArgs e) {
            // Render states are lost when a device is reset, so they are reapplied here on every
            // reset. Lighting is off so the vertex colours of boxes and lines show unshaded. The
            // depth buffer lets nearer bars hide farther ones.
            device.RenderState.FillMode    = FillMode.Solid;
            device.RenderState.CullMode    = Cull.CounterClockwise; // Cull if not on the front side
            device.RenderState.Lighting    = false;
            device.RenderState.ZBufferEnable = true;
        }

        #region critical resources

        /// <summary>
        /// The error array is swapped by reference under a lock with a 100 ms timeout. On timeout
        /// the exception is logged, the getter returns null and the setter keeps the previous
        /// array. RenderBoxes skips the bars when it gets null.
        /// </summary>
        private double[] Histogram {
            get {
                double[] result = null;
                try {
                    histoLock.AcquireReaderLock(100);
                    try {
                        result = histo;
                    } finally {
                        histoLock.ReleaseReaderLock();
                    }
                } catch(ApplicationException exc) {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to read from WinnerHistogram.histo.\r\nMessage: {0}\r\nTrace: {1}",
                                               exc.Message,
                                               exc.StackTrace);
                }
                return result;
            }

            set {
                try {
                    histoLock.AcquireWriterLock(100);
                    try {
                        histo = value;
                    } finally {
                        histoLock.ReleaseWriterLock();
                    }
                } catch(ApplicationException exc) {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to write to WinnerHistogram.histo.\r\nMessage: {0}\r\nTrace: {1}",
                                               exc.Message,
                                               exc.StackTrace);
                }
            }
        }

        #endregion // critical resources

        #region drawing

        private Device device;
        private Mesh box;
        private Matrix world;
        private MeshCreator meshCreator;
        private VertexBuffer lines;
        private int lineCount;
        private int width;
        private int height;
        /// <summary>
        /// The largest error seen since the last Reset. It is the scale for bar and label heights.
        /// </summary>
        private float maximum;
        private Color backColor;
        /// <summary>
        /// Guarded by histoLock and accessed only through Histogram. The length is the neuron count
        /// plus one.
        /// </summary>
        private double[] histo;
        private ReaderWriterLock histoLock;

        /// <summary>
        /// The auto depth buffer is required because device_DeviceReset enables z-buffering. If
        /// Context returns no device, nothing is hooked up and DrawDisplay does nothing.
        /// </summary>
        private void InitRenderDevice() {
            PresentParameters presentParams = new PresentParameters();
            presentParams.Windowed = true;
            presentParams.SwapEffect = SwapEffect.Discard;
            presentParams.AutoDepthStencilFormat = DepthFormat.D16;
            presentParams.EnableAutoDepthStencil = true;

            device = Context.CreateDevice(pnlDisplay, presentParams);
            if(device == null)
                return;
            device.DeviceReset += new EventHandler(device_DeviceReset);
            // Invoked directly once because the DeviceReset event only fires on later resets, not
            // for the initial creation.
            device_DeviceReset(device, new EventArgs());
        }

        /// <summary>
        /// Each nonzero error becomes one box, scaled to the bar height and to a cell footprint
        /// shrunk by toWidth so neighbouring bars keep a gap. For width 10, a cell is 2 units and a
        /// bar is 1.6 units wide. Row i goes toward -z and column j toward +x, offset by zero so
        /// that the grid is centred on x.
        /// </summary>
        private void RenderBoxes() {
            double[] winnerHistogram = Histogram;
            float scalingFactor  = 20f / width;
            if(box != null && winnerHistogram != null) {
                float toWidth = 4.0f / width;
                Vector3 zero = new Vector3(-10, 0, height / (float)width * 10f);
                for(int i = 0; i < height; ++i) {
                    for(int j = 0; j < width; ++j) {
                        int index = i*width + j;
                        // Index i*width + j matches the neuron numbering used in CalculateDisplay,
                        // so the extra maximum slot at the end is never drawn as a bar.
                        double qerror = winnerHistogram[index];
                        if(qerror != 0) {
                            float barHeight = 3*(float)(qerror / maximum);
                            Matrix scale = Matrix.Scaling(scalingFactor-toWidth, barHeight, scalingFactor-toWidth);
                            Matrix translation = Matrix.Translation(new Vector3(j*scalingFactor, 0, -i*scalingFactor) + zero);
                            device.Transform.World = scale * translation;
                            box.DrawSubset(0);
                        }
                    }
                }
            }

            // The grid lines use only a scale transform, with the same per-cell factor as the bars
            // in x and z.
            if(lines != null) {
                try {
                    Matrix scale = Matrix.Scaling(scalingFactor, 1, scalingFactor);
                    device.Transform.World = scale;
                    device.SetStreamSource(0, lines, 0);
                    device.VertexFormat = CustomVertex.PositionColored.Format;
                    device.DrawPrimitives(PrimitiveType.LineList, 0, lineCount);
                } catch(Exception e) {
                    Context.ErrorLog.WriteLine("Error while drawing primitives!\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
                }
            }
        }

        #endregion // drawing

        #region windows forms generated code

        private Sombrero.PlugIn.BusinessLogic.ISnapShot snapShot;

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
            this.pnlDisplay.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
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
            this.dlgScreenShot.FileName = "Q-Error-Diagramm.jpg";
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
            // QErrorMatrix
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(328, 270);
            this.Controls.Add(this.btnLabels);
            this.Controls.Add(this.btnCenter);
            this.Controls.Add(this.btnScreenShot);
            this.Controls.Add(this.btnBlackWhite);
            this.Controls.Add(this.pnlDisplay);
            this.VisibleChanged += new System.EventHandler(this.QErrorMatrix_VisibleChanged);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.CheckBox btnBlackWhite;
        private System.Windows.Forms.Button btnScreenShot;
        private System.Windows.Forms.SaveFileDialog dlgScreenShot;
        private System.Windows.Forms.ToolTip toolTip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCenter;
        private System.Windows.Forms.CheckBox btnLabels;
        private System.Windows.Forms.Panel pnlDisplay;
        /// <summary>
        /// A null value means the custom cursor file could not be loaded, and the default cursor is
        /// kept while rotating.
        /// </summary>
        private Cursor rotateCursor;
        /// <summary>
        /// Camera state: position, look-at target, and the right (camX) and up (camY) axes. The
        /// mouse handlers update these, and NormalizeCamera keeps them orthonormal.
        /// </summary>
        private Vector3 camPos;
        private Vector3 camTarget;
        private Vector3 camX;
        private Vector3 camY;
        private Point mousePos;
        private bool rotating;
        private bool moving;
        private bool showLabels;
        /// <summary>
        /// The view times projection matrix from the last SetupTransformMatrices call.
        /// TransformCoords uses it to map label positions to pixels.
        /// </summary>
        private Matrix matrix;
        private Sprite labels;
        private Texture texPoint;
        private Font labelFont;
        private Hashtable labelList;
        private ReaderWriterLock labelListLock;

        /// <summary>
        /// Same locking scheme as Histogram: a 100 ms timeout that is logged on failure. After a
        /// failed read the getter returns null.
        /// </summary>
        private Hashtable LabelList {
            get {
                Hashtable result = null;
                try {
                    labelListLock.AcquireReaderLock(100);
                    try {
                        result = labelList;
                    } finally {
                        labelListLock.ReleaseReaderLock();
                    }
                } catch(ApplicationException exc) {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to read from MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}",
                                               exc.Message,
                                               exc.StackTrace);
                }
                return result;
            }

            set {
                try {
                    labelListLock.AcquireWriterLock(100);
                    try {
                        labelList = value;
                    } finally {
                        labelListLock.ReleaseWriterLock();
                    }
                } catch(ApplicationException exc) {
                    Context.ErrorLog.WriteLine("A timeout occured while trying to write to MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}",
                                               exc.Message,
                                               exc.StackTrace);
                }
            }
        }

        private void InitNavigation() {
            mousePos    = Point.Empty;
            rotating    = false;
            moving      = false;
            showLabels  = false;

            labelList      = new Hashtable();
            labelListLock  = new ReaderWriterLock();
            snapShot       = null;

            // The relative path is resolved against the process working directory, and a failure
            // only costs the custom rotate cursor.
            try {
                rotateCursor = new System.Windows.Forms.Cursor("resources\\Rotate.cur");
            } catch(Exception exc) {
                Context.ErrorLog.WriteLine("An external cursor could not be loaded. Trace: {0}", exc.StackTrace);
                rotateCursor = null;
            }

            CenterView();
        }

        /// <summary>
        /// Creates the label-drawing resources on the current device the first time after
        /// construction or Reset.
        /// </summary>
        private void UpdateNavigation(ISnapShot snapShot) {
            if(null == labels) {
                labels                = new Sprite(device);
                labelFont             = meshCreator.GetLabelFont(device);
                texPoint              = meshCreator.CreatePointTexture(device);
            }
            this.snapShot = snapShot;
        }

        private void SetupTransformMatrices() {
            float width  = pnlDisplay.Width;
            float height = pnlDisplay.Height;
            // Guards against division by zero when the panel is collapsed to zero width or height.
            float aspect = (width == 0 || height == 0) ? 1.0f : (width / height);

            Matrix view = Matrix.LookAtLH(camPos, camTarget, camY);
            // A 45-degree vertical field of view with near and far planes at 1 and 100 units.
            Matrix proj = Matrix.PerspectiveFovLH((float)Math.PI / 4, aspect, 1, 100);
            device.Transform.World      = Matrix.Identity;
            device.Transform.View       = view;
            device.Transform.Projection = proj;
            matrix                      = view * proj;
        }

        /// <summary>
        /// Recomputes the up and right axes perpendicular to the view direction and rescales them
        /// to unit length. This stops them drifting apart after the repeated rotations in
        /// pnlDisplay_MouseMove. The sign flip on camY keeps it pointing the same way as the up
        /// vector passed to LookAtLH.
        /// </summary>
        private void NormalizeCamera() {
            Vector3 dir = camTarget - camPos;
            camY        = Vector3.Cross(camX, dir);
            camY *= - 1/camY.Length();
            camX  = Vector3.Cross(camY, dir);
            camX  *= 1 / camX.Length();
        }

        private void RenderLabels() {
            if(null == labels)
                return;

            labels.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortTexture);

            // The whole foreach runs inside DrawDisplay's try, so an exception here is logged for
            // the frame.
            foreach(DictionaryEntry label in LabelList) {
                string name     = (string)label.Key;
                Vector4 pos3d   = (Vector4)label.Value;
                name = name.Split(':')[1];
                // world is the identity set in the constructor, so this keeps label positions in
                // the same space as the bars.
                pos3d           = Multiply(pos3d, world);
                Point pos2d     = TransformCoords(pos3d);
                // TransformCoords returns Point.Empty for points in front of the projection plane
                // (Z <= 0), and those labels are not drawn.
                if(!pos2d.IsEmpty) {
                    DrawLabel(name, pos2d);
                }
            }

            labels.End();
        }

        /// <summary>
        /// Draws the point marker, then a readable label beside it. The text is drawn four times in
        /// the back colour, shifted one pixel up, down, left and right of (pos.X + 7, pos.Y - 5),
        /// and finally once in the front colour at that centre. This gives an outline that stays
        /// visible over bars of any colour.
        /// </summary>
        private void DrawLabel(string text, Point pos) {
            labels.Draw2D(texPoint,
                          PointF.Empty,
                          0,
                          new PointF(pos.X - 2, pos.Y - 2),
                          Color.White);
            Color front = meshCreator.FrontColor;
            Color back = meshCreator.BackColor;
            Rectangle rect;

            // MeasureString only supplies the rectangle size. Its location is overwritten before
            // each draw.
            rect     = labelFont.MeasureString(labels, text, DrawTextFormat.NoClip, front);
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

        /// <summary>
        /// Places the camera 23 units above the origin looking straight down. camY points along +z,
        /// so rows with larger z appear toward the top of the panel.
        /// </summary>
        private void CenterView() {
            camPos    = new Vector3(0, 23, 0);
            camTarget = new Vector3(0, 0, 0);
            camX      = new Vector3(1, 0, 0);
            camY      = new Vector3(0, 0, 1);
        }

        /// <summary>
        /// Projects a homogeneous point with the stored view-projection matrix, divides by W, and
        /// maps the result from the -1..1 range to panel pixels with Y flipped because screen Y
        /// grows downward. For example, a projected X/W of 0 on a 256-pixel-wide panel lands at
        /// pixel 128.
        /// </summary>
        private Point TransformCoords(Vector4 vec) {
            Vector4 projected = Multiply(vec, matrix);
            if(projected.Z <= 0)
                return Point.Empty;
            float x      = (projected.X / projected.W + 1) / 2f;
            float y      = (1 - projected.Y / projected.W) / 2f;
            int width    = pnlDisplay.Width;
            int height   = pnlDisplay.Height;
            Point p      = new Point();
            p.X          = (int)Math.Round(width * x);
            p.Y          = (int)Math.Round(height * y);
            return p;
        }

        /// <summary>
        /// Row vector times matrix, which is the convention the DirectX Matrix uses. It keeps the
        /// full W component that TransformCoords needs for the perspective divide.
        /// </summary>
        private Vector4 Multiply(Vector4 vec, Matrix mat) {
            Vector4 result = new Vector4();
            result.X      = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41;
            result.Y      = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42;
            result.Z      = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43;
            result.W      = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44;
            return result;
        }

        #region events

        private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
            DrawDisplay();
        }

        /// <summary>
        /// The left button starts panning and the right button starts orbiting. Any other button
        /// cancels both. Focus is taken so that mouse wheel events reach the panel.
        /// </summary>
        private void pnlDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            switch(e.Button) {
                case MouseButtons.Left:
                    moving = true;
                    mousePos = new Point(e.X, e.Y);
                    break;
                case MouseButtons.Right:
                    rotating = true;
                    mousePos = new Point(e.X, e.Y);
                    if(rotateCursor != null) {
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
        /// Moves the camera one unit along the view direction: toward the target when Delta is
        /// positive, away when negative. It never gets closer than 3 units. For example, from a
        /// distance of 3.5 one step would leave 2.5, whose square 6.25 is below 9, so the camera is
        /// put back at exactly 3 units.
        /// </summary>
        private void pnlDisplay_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            Vector3 dir = camTarget - camPos;
            Vector3 n   = Vector3.Normalize(dir);
            if(e.Delta < 0) {
                n = -n;
            }
            camPos += n;
            if(Vector3.Subtract(camTarget, camPos).LengthSq() < 9) { // camPos is too close in direction of dir from camTarget
                camPos = camTarget - 3 * Vector3.Normalize(dir);
            }
            DrawDisplay();
        }

        private void pnlDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if(!moving && !rotating)
                return;
            switch(e.Button) {
                case MouseButtons.Left:
                    moving = false;
                    break;
                case MouseButtons.Right:
                    rotating = false;
                    pnlDisplay.Cursor = System.Windows.Forms.Cursors.Default;
                    break;
            }
            DrawDisplay();
        }

        /// <summary>
        /// Both branches can run on the same move when both flags are set, because the second check
        /// is not an else.
        /// </summary>
        private void pnlDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if(!moving && !rotating)
                return;
            float deltaX = (float)(e.X - mousePos.X);
            float deltaY = (float)(e.Y - mousePos.Y);
            mousePos = new Point(e.X, e.Y);
            if(moving) {
                // Pan deltas are fractions of the panel size scaled by the camera distance, so
                // dragging feels the same at any zoom. On a 256-pixel panel at distance 20, a
                // 64-pixel drag shifts the view 5 units. Position and target move together, so the
                // view direction is unchanged.
                deltaX /= pnlDisplay.Width;
                deltaY /= pnlDisplay.Height;
                Vector3 dir = camTarget - camPos;
                float camDist = dir.Length();
                Vector3 right = camDist * camX;
                Vector3 up = -camDist * camY;
                camPos += -deltaX * right - deltaY * up;
                camTarget += -deltaX * right - deltaY * up;
            } if(rotating) {
                // Dragging across the full panel width or height rotates by pi. The vector from
                // camera to target is yawed about camY and pitched about camX, and the camera is
                // placed back at the same offset from the fixed target, so the view orbits it.
                float xAngle = (float)(Math.PI * deltaX / pnlDisplay.Width);
                float yAngle = (float)(Math.PI * deltaY / pnlDisplay.Height);
                Vector3 camToTarget = camTarget - camPos;
                Matrix pitch = Matrix.RotationAxis(camX, yAngle);
                Matrix yaw   = Matrix.RotationAxis(camY, xAngle);
                camToTarget.TransformCoordinate(yaw);
                camToTarget.TransformCoordinate(pitch);
                camX.TransformCoordinate(yaw);
                camY.TransformCoordinate(pitch);
                camPos = camTarget - camToTarget;
                NormalizeCamera();
            }
            DrawDisplay();
        }

        /// <summary>
        /// FilterIndex is 1-based and follows the order of the dialog's filter string. Back buffer
        /// 0 of swap chain 0 holds the last rendered frame, and it is disposed even if saving
        /// fails.
        /// </summary>
        private void btnScreenShot_Click(object sender, System.EventArgs e) {
            if(dlgScreenShot.ShowDialog() != DialogResult.OK)
                return;
            ImageFileFormat format = ImageFileFormat.Jpg;
            switch(dlgScreenShot.FilterIndex) {
                case 1:
                    format = ImageFileFormat.Jpg;
                    break;
                case 2:
                    format = ImageFileFormat.Png;
                    break;
                case 3:
                    format = ImageFileFormat.Bmp;
                    break;
            }
            Surface surface = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            try { SurfaceLoader.Save(dlgScreenShot.FileName, format, surface); } finally { surface.Dispose(); }
        }
        #endregion // events

        #region preferences

        /// <summary>
        /// Replaces the bar mesh with one using the other pair of gradient colours. Because Update
        /// only creates a box when none exists, the choice lasts until Reset.
        /// </summary>
        private void btnBlackWhite_CheckedChanged(object sender, System.EventArgs e) {
            int colFrom = btnBlackWhite.Checked ? unchecked((int)0xFFC0C0C0) : unchecked((int)0xFFFF007F);
            int colTo   = btnBlackWhite.Checked ? unchecked((int)0xFF202020) : unchecked((int)0xFF7F0000);
            if(box != null)
                box.Dispose();
            box = meshCreator.CreateBox(device, colFrom, colTo);
            DrawDisplay();
        }

        private void btnLabels_CheckedChanged(object sender, System.EventArgs e) {
            showLabels = btnLabels.Checked;
            DrawDisplay();
        }

        /// <summary>
        /// Restores the initial top-down camera and redraws immediately.
        /// </summary>
        private void btnCenter_Click(object sender, System.EventArgs e) {
            CenterView();
            DrawDisplay();
        }
        #endregion // preferences
    }
}
