using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Sombrero.PlugIn;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.Gui;

namespace Sombrero.DefaultPlugIn.Gui {
	/// <summary>
	/// Stellt ein kumuliertes Gewinnhistogramm in einem interaktiven 3D-Schaubild dar.
	/// </summary>
	public class WinnerHistogram : VisualizationBase {
		
		private static readonly string NAME = "Kumuliertes Gewinnhistogramm";
		private static readonly string ID = "37e02f30-8c53-4f82-be13-b18f954452db";

		/// <summary>
		/// Grafikdevice
		/// </summary>
		private Device device;
		/// <summary>
		/// Ein Box-Mesh für die Darstellung der Karte
		/// </summary>
		private Mesh box;
		/// <summary>
		/// Die Welttransformation der Labels
		/// </summary>
		private Matrix world;
		/// <summary>
		/// Klasse zur Erstellung von 3D-Meshes
		/// </summary>
		private MeshCreator meshCreator;
		/// <summary>
		/// Vertex-Buffer mit den Linien
		/// </summary>
		private VertexBuffer lines;
		/// <summary>
		/// Anzahl der Linien
		/// </summary>
		private int lineCount;
		/// <summary>
		/// Die Breite der Karte
		/// </summary>
		private int width;
		/// <summary>
		/// Die Höhe der Karte
		/// </summary>
		private int height;
		/// <summary>
		/// Die Hintergrundfarbe
		/// </summary>
		private Color backColor;
		/// <summary>
		/// Das anzuzeigende kumulierte Gewinnhistogramm.
		/// </summary>
		private IWinnerHistogram histo;
		/// <summary>
		/// Ein Lock zur threadsicheren Sichtbarmachung des kumulierten Gewinnhistogrammes.
		/// </summary>
		private ReaderWriterLock histoLock;

		private CheckBox btnBlackWhite;
		private Button btnScreenShot;
		private SaveFileDialog dlgScreenShot;
		private ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		private Button btnCenter;
		private CheckBox btnLabels;
		private Panel pnlDisplay;
		/// <summary>
		/// Public Konstruktor
		/// </summary>
		/// <param name="context">Der applikationsweite Kontext</param>
		public WinnerHistogram(IApplicationContext context) : base(context) {
			// Variablendefinition
			device = null;
			box = null;
			world = Matrix.Identity;
			meshCreator = MeshCreator.Instance;
			backColor = Color.White;
			lines = null;
			lineCount = 0;
			width = 0;
			height = 0;
			this.histo = null;
			this.histoLock = new ReaderWriterLock();
			this.InitNavigation();
			
			// Standard-Designerinitialisierung
			InitializeComponent();

			// The window title uses the fixed name of the view.
			this.Text = this.Name;
		}

		/// <summary>
		/// Überprüft, ob <paramref>IVisualizationInfo</paramref> eine Darstellung kompatibel ist, d.h. ob sie von dieser Darstellung visualisiert werden kann.
		/// </summary>
		/// <param name="info">Die Informationen über die Karte</param>
		/// <returns>true, falls die Darstellung die Karte beschreiben kann; false, sonst</returns>
		public override bool IsSupported(IVisualizationInfo info) {
			// wird kein IVisualizationInfo übergeben, ist die Darstellung immer kompatibel
			if(info == null) {
				// A null info counts as compatible.
				return true;
			}
			// Only maps with one or two topology dimensions can be laid out on the grid.
			return info.NumDimensions>0 && info.NumDimensions<3;
		}
			
		/// <summary>
		/// Diese Methode stellt die Sichtbarmachung auf den neuesten Stand, indem sie ein abgrenzbares Stück des Modells (als Snapshot übergeben) aufnimmt und darstellt.
		/// Jede pl-spezifische Klasse muss diese Methode implementieren, da sich die Darstellung sonst nicht ändert.
		/// </summary>
		/// <param name="snapShot">Ein Schnappschuß, der den Anzeigezustand des Modells spiegelt</param>
		public override void Update(ISnapShot snapShot) {
			if(box == null) {
				// The box is created lazily here because the device only exists once the control
				// is visible.
				box = meshCreator.CreateBox(device, Color.FromArgb(0x00,0xC0,0xFF).ToArgb(), Color.FromArgb(0x00,0x64,0x85).ToArgb());
			}
			// The map size is read only while no line buffer exists. Reset clears lines, so the
			// next Update takes the size of a new map.
			if(this.lines == null) {
				this.width = snapShot.Som.Topology.Dimensions[0];
				this.height = snapShot.Som.Topology.Dimensions[1];
			
				int argb = Color.Gray.ToArgb();
				this.lines = meshCreator.CreateLineList(device, width, height, argb);
				// CreateLineList is drawn with this count. It assumes one line per grid column and
				// row boundary: (width+1)+(height+1).
				this.lineCount = width+height+2;
			}
			// This only fills an empty histogram. CalculateDisplay replaces it on every
			// calculation.
			if(this.Histogram == null) {
				this.Histogram = snapShot.Som.Histogram;
			}

			this.UpdateNavigation(snapShot);
			
			base.Update(snapShot);
		}
		
		/// <summary>
		/// Diese Methode zeichnet die aktuelle Sichtbarmachung in das Designer-Tool.
		/// Jede pl-spezifische Klasse muss diese Methode implementieren, da sich die Darstellung sonst nicht ändert.
		/// </summary>
		public override void DrawDisplay() {
			// falls das Device null ist, muss kein Zeichenvorgang durchgeführt werden
			if(device == null) {
				return;
			}
			
			
			try {
				// Vorderseite und Z-Puffer löschen
				device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);

				// Szene einleiten
				device.BeginScene();

				// The matrices must be set before RenderLabels, because TransformCoords uses the
				// stored view-projection matrix.
				SetupTransformMatrices();
			
				// Elemente zeichnen
				RenderBoxes();
				if(showLabels) {
					RenderLabels();
				}

				// Szene beenden
				device.EndScene();
			
				// Vorderseite anzeigen
				device.Present();
			}
			catch(Exception exc) {
				// Drawing errors are logged rather than thrown, because this also runs from paint
				// and mouse handlers.
				base.Context.ErrorLog.WriteLine("An error occured while drawing visualization.\r\nMessage: {0}\r\nTrace: {1}", exc.Message, exc.StackTrace);
			}
		}

		/// <summary>
		/// Berechnung der anzuzeigenden Darstellung.
		/// </summary>
		/// <param name="snapShot">Der Schnappschuss des Modells, das dargestellt werden soll.</param>
		public override void CalculateDisplay(ISnapShot snapShot) {
			ISom som = snapShot.Som;
			IWinnerHistogram histogram = som.Histogram;
			this.Histogram =  histogram;
			Hashtable list = new Hashtable();

			int nameColumn = snapShot.NameColumn;
			int max = histogram.Maximum;

			// The grid spans x from -10 to +10 whatever the map width, so one cell is 20/width
			// units wide. diff4 moves the origin to the left edge and pushes the first row to
			// +10*height/width. Example: width 10, height 5 gives diff 2, and cell x=3 sits at
			// 6-10 = -4.
			float diff = 20.0f/width; //Abstand zwischen zwei Neuronen
			Vector4 diff4 = new Vector4(-10, 0, 10f * height / width, 0);
			for(int i=0; i<som.Winners.Count; i++) {
				// Informationen über diesen Winner aus dem Modell entnehmen
				int neuron = som.Winners[i].Neuron;
				int value  = histogram[neuron];
				float x = neuron%width;
				// Heights are scaled so the most frequent winner is 5 units tall. Example: value 3
				// with max 6 gives 2.5. This must match the box height in RenderBoxes, or the
				// labels float off the bars.
				float y = 5 * value/(float) max;
				// Integer division gives the row index. It is negated so rows run toward -z, the
				// same as the -y*diff translation in RenderBoxes.
				float z = -neuron/width;

				Vector4 lbl = new Vector4(x*diff, y, z*diff, 1) + diff4;
				string label = neuron + ":" + value;
				// The key "neuron:value" makes repeated winners of the same neuron collapse into
				// one entry. RenderLabels takes the text after ':' as the shown value, so the key
				// must keep this format.
				list[label] = lbl;
			}
			// The whole table is swapped in under the lock, so RenderLabels never sees a
			// half-filled list.
			this.LabelList = list;
		}
		
		/// <summary>
		/// Name dieser Darstellung
		/// </summary>
		public override string Name {
			get { return NAME; }
		}

		/// <summary>
		/// Identifikation dieser Darstellung
		/// </summary>
		public override string Id {
			get { return ID; }
		}

		/// <summary>
		/// Wird das Steuerelement sichtbar, muss das DirectX-Device erstellt werden
		/// </summary>
		private void WinnerHistogram_VisibleChanged(object sender, System.EventArgs e) {
			if(this.Visible) {
				InitRenderDevice();
			}
			else {
				// Resources are freed before the device because they were created on it.
				Reset();
				if(device != null) {
					device.Dispose();
					device = null;
				}
			}
		}
		
		/// <summary>
		/// Setzt diese Visualisierung zurück und gibt alle DirectX-Ressourcen wieder frei.
		/// </summary>
		public override void Reset() {
			if(box != null) {
				box.Dispose();
				box = null;
			}
			if(lines != null) {
				lines.Dispose();
				lines = null;
			}
			if(this.labels != null) {
				this.labels.Dispose(); this.labels = null;
				this.labelFont.Dispose(); this.labelFont = null;
				this.texPoint.Dispose(); this.texPoint = null;
			}
			this.Histogram = null;
			base.Reset();
		}

		/// <summary>
		/// Das DirectX-Device muss erneut initialisiert werden, falls es verloren geht.
		/// </summary>
		private void device_DeviceReset(object sender, System.EventArgs e) {
			// Render states are lost when the device resets, so they are set again here.
			// InitRenderDevice also calls this once directly.
			device.RenderState.FillMode	= FillMode.Solid;
			device.RenderState.CullMode = Cull.CounterClockwise;
			// Lighting is off, so the boxes show their vertex colours as they are.
			device.RenderState.Lighting = false;	

			device.RenderState.ZBufferEnable  = true;
		}
		
		/// <summary>
		/// Threadsicher auf <see>WinnerHistogramm.histo</see> zugreifen.
		/// </summary>
		private IWinnerHistogram Histogram {
			get {
				IWinnerHistogram result = null;
				try {
					// Lock waits are limited to 100 ms. On timeout ReaderWriterLock throws
					// ApplicationException. The getter then returns null and the setter keeps the
					// old value; callers must handle null.
					this.histoLock.AcquireReaderLock(100);
					try {
						result = this.histo;
					}
					finally {
						this.histoLock.ReleaseReaderLock();
					}
				}
				catch(ApplicationException e) {
					base.Context.ErrorLog.WriteLine("A timeout occured while trying to read from WinnerHistogram.histo.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
				return result;
			}
			set {
				try {
					this.histoLock.AcquireWriterLock(100);
					try {
						this.histo = value;
					}
					finally {
						this.histoLock.ReleaseWriterLock();
					}
				}
				catch(ApplicationException e) {
					base.Context.ErrorLog.WriteLine("A timeout occured while trying to write to WinnerHistogram.histo.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
			}
		}


		/// <summary>
		/// Initialisierung des DirectX-Render-Device
		/// </summary>
		private void InitRenderDevice() {
			PresentParameters pp = new PresentParameters();
			pp.Windowed             = true;
			pp.SwapEffect           = SwapEffect.Discard;
			pp.AutoDepthStencilFormat = DepthFormat.D16;
			pp.EnableAutoDepthStencil = true;

			// The device may be null here, for example when the application context cannot create
			// one. DrawDisplay then draws nothing.
			device = base.Context.CreateDevice(this.pnlDisplay, pp);
			
			if(device == null) {
				return;
			}

			// Eventhandler für die Wiederherstellung des Device zuweisen
			device.DeviceReset += new System.EventHandler(this.device_DeviceReset);
		
			// Device initialisieren
			device_DeviceReset(device, new EventArgs());
		}
		

		/// <summary>
		/// Render alle sichtbaren Kästen.
		/// </summary>
		private void RenderBoxes() {
			IWinnerHistogram histo = this.Histogram;

			float diff = 20.0f/width; //Abstand zwischen zwei Neuronen
			if(this.box != null && histo != null) {
				int max = histo.Maximum;
				// Each box is drawn 4/width narrower than a cell so a gap shows between
				// neighbours. Example: width 10 gives cell 2 and box 1.6.
				float offset = 4.0f/width;
				Vector3 vec3 = new Vector3(-10, 0, (10f * height/width));
				for(int y=0; y<height; y++) {
					for(int x=0; x<width; x++) {
						// Informationen über diesen Winner aus dem Modell entnehmen
						int neuron = y*width + x;
						int value = histo[neuron];
						// Cells that never won are skipped. So max is at least the value whenever
						// the division below runs, and max is never zero there.
						if(value == 0) {
							continue;
						}
						float h = 5 * value / (float)max;
						Matrix scale = Matrix.Scaling(diff - offset, h, diff - offset);
						Matrix xlation = Matrix.Translation(new Vector3(x*diff, 0, -y*diff) + vec3); 

						// Scale comes before translation because DirectX matrices act on row
						// vectors. Swapping the order would also scale the position.
						device.Transform.World = scale * xlation;

						// Meshes zeichnen
						this.box.DrawSubset(0);
					}
				}
			}
			
			if(this.lines != null) {
				// Linien zeichnen
				try {
					// The line grid is built in cell units and scaled only in x and z, so it lines
					// up with the boxes.
					Matrix scale = Matrix.Scaling(diff, 1, diff);
					device.Transform.World = scale;
				
					device.SetStreamSource(0, lines, 0);
					device.VertexFormat = VertexFormats.Diffuse | VertexFormats.Position;
					device.DrawPrimitives(PrimitiveType.LineList, 0, lineCount);
				}
				catch(Exception e) {
					base.Context.ErrorLog.WriteLine("Error while drawing primitives!\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
			}

		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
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
			this.dlgScreenShot.FileName = "Gewinnhisto.jpg";
			this.dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
			this.dlgScreenShot.Title = "Bildschirmfoto speichern...";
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
			// WinnerHistogram
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(328, 270);
			this.Controls.Add(this.btnLabels);
			this.Controls.Add(this.btnCenter);
			this.Controls.Add(this.btnScreenShot);
			this.Controls.Add(this.btnBlackWhite);
			this.Controls.Add(this.pnlDisplay);
			this.VisibleChanged += new System.EventHandler(this.WinnerHistogram_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion
		#region Navigation

		/// <summary>
		/// Cursor für die Drehung der Ansicht
		/// </summary>
		private System.Windows.Forms.Cursor rotateCursor;
		/// <summary>
		/// Position der Kamera
		/// </summary>
		private Vector3 camPos;
		/// <summary>
		/// Zielpunkt der Kamera
		/// </summary>
		private Vector3 camTarget;
		/// <summary>
		/// Horizontale Achse der Kamera
		/// </summary>
		private Vector3 camX;
		/// <summary>
		/// Vertikale Achse der Kamera
		/// </summary>
		private Vector3 camY;
		/// <summary>
		/// Letzte Mausposition
		/// </summary>
		private Point mousePos;
		/// <summary>
		/// Wird die Ansicht gerade gedreht?
		/// </summary>
		private bool rotating;
		/// <summary>
		/// Wird die Ansicht gerade verschoben?
		/// </summary>
		private bool moving;
		/// <summary>
		/// Sollen die Labels angezeigt werden?
		/// </summary>
		private bool showLabels;
		/// <summary>
		/// Matrix für die Projektion auf den Bildschirm
		/// </summary>
		private Matrix matrix;
		/// <summary>
		/// Sprite zum Zeichnen der Labels
		/// </summary>
		private Sprite labels;
		/// <summary>
		/// Textur für die Markierungspunkte
		/// </summary>
		private Texture texPoint;
		/// <summary>
		/// Schriftart der Labels
		/// </summary>
		private Microsoft.DirectX.Direct3D.Font labelFont;
		/// <summary>
		/// Der zuletzt erhaltene Schnappschuss
		/// </summary>
		private ISnapShot snapShot;
	
		/// <summary>
		/// Liste mit den Labels und ihren Positionen
		/// </summary>
		private Hashtable labelList;
		/// <summary>
		/// Lock für <see>WinnerHistogram::labelList</see>
		/// </summary>
		private ReaderWriterLock labelListLock;

		/// <summary>
		/// Threadsicher auf <see>WinnerHistogram::labelList</see> zugreifen.
		/// </summary>
		private Hashtable LabelList {
			get {
				Hashtable result = null;
				try {
					// Same 100 ms timeout rule as Histogram. On timeout the getter yields null.
					this.labelListLock.AcquireReaderLock(100);
					try {
						result = this.labelList;
					}
					finally {
						this.labelListLock.ReleaseReaderLock();
					}
				}
				catch(ApplicationException e) {
					base.Context.ErrorLog.WriteLine("A timeout occured while trying to read from MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
				return result;
			}
			set {
				try {
					this.labelListLock.AcquireWriterLock(100);
					try {
						this.labelList = value;
					}
					finally {
						this.labelListLock.ReleaseWriterLock();
					}
				}
				catch(ApplicationException e) {
					base.Context.ErrorLog.WriteLine("A timeout occured while trying to write to MatrixInInputSpace.labelList.\r\nMessage: {0}\r\nTrace: {1}", e.Message, e.StackTrace);
				}
			}
		}


		/// <summary>
		/// Initialisierung der Navigationsparameter
		/// </summary>
		private void InitNavigation() {
			// Initialize data
			mousePos   = Point.Empty;
			rotating   = false;
			moving     = false;
			showLabels = false;
			// This runs before InitializeComponent, so it may touch only fields and not the
			// controls.
			labelList = new Hashtable();
			labelListLock = new ReaderWriterLock();
			snapShot = null;

			try {
				// Try to load an external cursor
				rotateCursor = new System.Windows.Forms.Cursor("resources\\Rotate.cur");
			} catch(Exception e) {
				// Without the cursor file, rotating keeps the default cursor.
				base.Context.ErrorLog.WriteLine("An external cursor could not be loaded. Trace: {0}", e.StackTrace);
				rotateCursor = null;
			}
			CenterView();
		}

		/// <summary>
		/// Aktualisieren der Parameter
		/// </summary>
		private void UpdateNavigation(ISnapShot snapShot) {
			//Initialisierung der Label-Ressourcen
			if(labels == null) {
				// Labels
				labels = new Sprite(device);
				labelFont = meshCreator.GetLabelFont(device);
				texPoint = meshCreator.CreatePointTexture(device);
			}
			this.snapShot = snapShot;
		}

		private void SetupTransformMatrices() {
			// Kamera ausrichten
			float width  = this.pnlDisplay.Width;
			float height = this.pnlDisplay.Height;
			// This guards against a zero-sized panel, for example while it is minimised.
			float aspect = (width==0 || height==0) ? 1.0f : width/height;
			Matrix matView = Matrix.LookAtLH(camPos, camTarget, camY);
			
			// Projektionsmatrix
			Matrix matProj = Matrix.PerspectiveFovLH((float)(Math.PI/4.0f), aspect, 1f, 100.0f);

			// Welt-Koordinaten
			device.Transform.World      = Matrix.Identity;
			device.Transform.View       = matView;
			device.Transform.Projection = matProj;
			//Matrixmultiplikation für die Projektion von Inputspace nach Bildschirm
			this.matrix = matView * matProj;
		}

		/// <summary>
		/// Normalisiert die Kamera
		/// </summary>
		private void NormalizeCamera() {
			// Kamera in die Bildschirmebene transformieren
			Vector3 cur = this.camTarget - this.camPos;

			this.camY = Vector3.Cross(this.camX, cur);
			// Both axes are brought back to unit length and kept perpendicular to the view
			// direction. The sign flip keeps camY pointing the same way as before the cross
			// product.
			this.camY *= -1/this.camY.Length();

			this.camX = Vector3.Cross(this.camY, cur);
			this.camX *= 1/this.camX.Length();
		}
	
		/// <summary>
		/// Alle Labels zeichnen
		/// </summary>
		private void RenderLabels() {
			if(labels == null) {
				return;
			}

			labels.Begin(SpriteFlags.AlphaBlend|SpriteFlags.SortTexture);

			Hashtable list = this.LabelList;
			
			foreach(DictionaryEntry entry in list) {
				string target = (string)entry.Key;
				Vector4 pos = (Vector4)entry.Value;

				// Wert aus dem Schlüssel des Labels holen
				string label = target.Split(':')[1];

				// world stays the identity, so the positions are used as computed in
				// CalculateDisplay.
				pos = Multiply(pos, world);
				// Position im Bildschirmkoordinatensystem berechnen
				Point point = TransformCoords(pos);
				
				// Labels nur zeichnen, wenn die Position sichtbar ist
				if(!point.IsEmpty) {
					DrawLabel(label, point);
				}
			}

			labels.End();
		}

		/// <summary>
		/// Zeichnet ein Label an die gegebene Stelle
		/// </summary>
		private void DrawLabel(string text, Point pos) {
			// This point marker is drawn at the label position, moved up and left by 2 pixels.
			labels.Draw2D(texPoint, Point.Empty, 0, new PointF(pos.X-2, pos.Y-2), Color.White);
			
			Color front = meshCreator.FrontColor;
			Color back  = meshCreator.BackColor;

			// Schatten des Textes
			Rectangle size = labelFont.MeasureString(labels, text, DrawTextFormat.Center, front);
			// Four copies, each shifted by one pixel, form a dark outline around the text. The
			// text itself sits 7 pixels right of the point and 5 pixels above it.
			size.Location = new Point(pos.X+7, pos.Y+7-13);
			labelFont.DrawText(labels, text, size, DrawTextFormat.Center, back);
			
			size.Location = new Point(pos.X+6, pos.Y+7-12);
			labelFont.DrawText(labels, text, size, DrawTextFormat.Center, back);

			size.Location = new Point(pos.X+8, pos.Y+7-12);
			labelFont.DrawText(labels, text, size, DrawTextFormat.Center, back);

			size.Location = new Point(pos.X+7, pos.Y+7-11);
			labelFont.DrawText(labels, text, size, DrawTextFormat.Center, back);

			// Text selbst
			size.Location = new Point(pos.X+7, pos.Y+7-12);
			labelFont.DrawText(labels, text, size, DrawTextFormat.Center, front);
		}

		/// <summary>
		/// Ansicht zentrieren
		/// </summary>
		private void CenterView() {
			camPos    = new Vector3(0, 23, 0);
			camTarget = new Vector3(0, 0, 0);
			camX      = new Vector3(1, 0, 0);
			camY      = new Vector3(0, 0, 1);
		}

		/// <summary>
		/// Berechnet die Position auf dem Bildschirm der gegebenen Punkte.
		/// </summary>
		private Point TransformCoords(Vector4 vec) {
			Vector4 trans = Multiply(vec, matrix);

			// Points behind the camera return Point.Empty and are not drawn. A point that lands
			// exactly on pixel (0,0) is also treated as hidden.
			if(trans.Z <= 0) {
				// Position wird nicht sichtbar dargestellt
				return Point.Empty;
			}

			// Clip space from -1..1 is mapped to 0..1, with y flipped because screen y grows
			// downward.
			float x = (trans.X/trans.W + 1) / 2;
			float y = (1 - trans.Y/trans.W) / 2;

			int width  = pnlDisplay.Width;
			int height = pnlDisplay.Height;
			Point point = new Point();
			point.X = (int)Math.Round(width*x);
			point.Y = (int)Math.Round(height*y);
			return point;
		}
		
		/// <summary>
		/// Gibt eine neue Vektor zurück, der das Produkt von <paramref>mat</paramref> und <paramref>vec</paramref> darstellt.
		/// </summary>
		/// <param name="vec">Ein gegebender Vektor</param>
		/// <param name="mat">Eine gegebene Matrix</param>
		/// <returns>Der produzierte Vektor</returns>
		private Vector4 Multiply(Vector4 vec, Matrix mat) {
			Vector4 result = new Vector4();
			// This is a row vector times a matrix, the DirectX convention, so it matches the
			// device transforms.
			result.X = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41;
			result.Y = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42;
			result.Z = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43;
			result.W = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44;
			
			return result;
		}

		/// <summary>
		/// Zeichnen-Funktion.
		/// </summary>
		private void pnlDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			DrawDisplay();
		}

		/// <summary>
		/// Navigation: Maus wird niedergedrückt.
		/// </summary>
		private void pnlDisplay_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			switch(e.Button) {
				case MouseButtons.Left:
					moving   = true;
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
					moving   = false;
					rotating = false;
					break;
			}
			pnlDisplay.Focus();
			DrawDisplay();
		}

		/// <summary>
		/// Navigation: Mausrad wird verwendet.
		/// </summary>
		private void pnlDisplay_MouseWheel(object sender, MouseEventArgs e) {
			// Zoom Vorwärts / Rückwärts.
			Vector3 move = this.camTarget - this.camPos;
			// Each wheel event moves exactly one unit, whatever the size of Delta.
			Vector3 dir  = Vector3.Normalize(move);
			if(e.Delta<0) {
				dir = -dir;
			}
			this.camPos += dir;

			// The camera is kept at least 3 units (squared length 9) from the target. It is placed
			// along the direction from before the step, so it cannot pass through the target.
			if(Vector3.Subtract(this.camTarget, this.camPos).LengthSq()<9) {
				// Immer mindestens einen bestimmten  Abstand zum Target einhalten.
				this.camPos = this.camTarget - 3*Vector3.Normalize(move);
			}
			DrawDisplay();
		}

		/// <summary>
		/// Navigation: Maus wird losgelassen.
		/// </summary>
		private void pnlDisplay_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			// A release is ignored when no drag was started in the panel.
			if(!moving && !rotating) return;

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
		/// Navigation: Bewegung mit der Maus.
		/// </summary>
		private void pnlDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(!moving && !rotating) return;

			float deltaX = (float)e.X - this.mousePos.X;
			float deltaY = (float)e.Y - this.mousePos.Y;
			this.mousePos = new Point(e.X, e.Y);
			
			if(moving) {
				// Bildschirm-Verlagerung
				deltaX /= this.pnlDisplay.Width;
				deltaY /= this.pnlDisplay.Height;

				Vector3 cur = this.camTarget - this.camPos;
				float distance = cur.Length();

				Vector3 xLen = distance * this.camX;
				// This is negated because screen y grows downward while camY points up in the
				// view.
				Vector3 yLen = -distance * this.camY;

				// Camera and target move together, so panning does not change the view direction.
				// The shift scales with the distance, so the map follows the mouse at any zoom
				// level.
				this.camPos    -= deltaX*xLen + deltaY*yLen;
				this.camTarget -= deltaX*xLen + deltaY*yLen;
			}
			if(rotating) {
				// Bildschirm-Drehung
				float angleX = (float)(Math.PI*deltaX / this.pnlDisplay.Width);
				float angleY = (float)(Math.PI*deltaY / this.pnlDisplay.Height);

				Vector3 vec = this.camTarget - this.camPos;

				Matrix matX = Matrix.RotationAxis(this.camX, angleY);
				Matrix matY = Matrix.RotationAxis(this.camY, angleX);

				vec.TransformCoordinate(matY);
				vec.TransformCoordinate(matX);

				this.camX.TransformCoordinate(matY);
				this.camY.TransformCoordinate(matX);

				// The target stays fixed and the camera orbits around it.
				this.camPos = this.camTarget - vec;

				NormalizeCamera();
			}
			
			DrawDisplay();
		}

		/// <summary>
		/// Ein Bildschirmfoto auf Wunsch des Benutzers abspeichern.
		/// </summary>
		private void btnScreenShot_Click(object sender, System.EventArgs e) {
			if(dlgScreenShot.ShowDialog() != DialogResult.OK) {
				return;
			}

			ImageFileFormat fmt;
			switch(dlgScreenShot.FilterIndex) {
				case 1:
					fmt = ImageFileFormat.Jpg;
					break;
				case 2:
					fmt = ImageFileFormat.Png;
					break;
				case 3:
					fmt = ImageFileFormat.Bmp;
					break;
				default:
					fmt = ImageFileFormat.Jpg;
					break;
			}

			// This saves what is currently in the back buffer.
			Surface s = device.GetBackBuffer(0, 0, BackBufferType.Mono);
			try { SurfaceLoader.Save(dlgScreenShot.FileName, fmt, s); } finally { s.Dispose(); }
		}

		/// <summary>
		/// Umstellen auf Schwarz-Weiß.
		/// </summary>
		private void btnBlackWhite_CheckedChanged(object sender, System.EventArgs e) {
			// Black and white only changes the box colours. The box is rebuilt with the new
			// colours.
			int front = btnBlackWhite.Checked ? Color.FromArgb(0xC0,0xC0,0xC0).ToArgb() : Color.FromArgb(0x00,0xC0,0xFF).ToArgb();
			int back  = btnBlackWhite.Checked ? Color.FromArgb(0x20,0x20,0x20).ToArgb() : Color.FromArgb(0x00,0x64,0x85).ToArgb();
			if(box != null)
				box.Dispose();
			box = meshCreator.CreateBox(device, front, back);
			DrawDisplay();
		}

		/// <summary>
		/// Labels ein- oder ausblenden.
		/// </summary>
		private void btnLabels_CheckedChanged(object sender, System.EventArgs e) {
			showLabels = btnLabels.Checked;
			DrawDisplay();
		}

		/// <summary>
		/// Ansicht um Karte zentrieren.
		/// </summary>
		private void btnCenter_Click(object sender, System.EventArgs e) {
			CenterView();
			DrawDisplay();
		}

		#endregion
	}
}
