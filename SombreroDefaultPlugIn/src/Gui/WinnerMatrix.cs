/*
 * Draws a self-organizing map's neuron grid as a Direct3D mesh. Each neuron is coloured, and in 3D
 * also raised, by the neighbourhood-function factor that the current winner neuron exerts on it.
 * Each data row's name is shown as a label at its winning neuron. Update builds the mesh on the
 * first snapshot and stores that snapshot. CalculateDisplay rewrites vertex colours and heights
 * and swaps in a new label table under a reader/writer lock. DrawDisplay sets the camera
 * transforms, then draws the mesh and labels once per tile matrix; cyclic axes can be tiled. The
 * device exists only while the control is visible, and hiding it disposes the device and calls
 * Reset.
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
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.Gui;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace Sombrero.DefaultPlugIn.Gui
{
  /// <summary>
  /// Gewinner-Matrix
  /// </summary>
  public class WinnerMatrix : VisualizationBase
  {
    static readonly string NAME = "Gewinnermatrix";
    /// <summary>
    /// Fixed identifier returned by the Id property.
    /// </summary>
    static readonly string ID = "025567ba-01b0-4444-af04-4e7a7662530a";


    #region Mitglieder: 3D

    Device device;
    /// <summary>
    /// Created once on the first Update after a Reset; CalculateDisplay rewrites its vertex data
    /// and Reset disposes it.
    /// </summary>
    Mesh mesh;

    /// <summary>
    /// World-space size of one full map period, used as the offset between tiled copies.
    /// </summary>
    SizeF meshSize;
    /// <summary>
    /// One world translation per drawn copy; null means RenderMesh rebuilds the layout.
    /// RenderLabels repeats labels with the same matrices.
    /// </summary>
    Matrix[] meshWorld;
    /// <summary>
    /// Per-axis wrap-around flags copied from the topology; they decide how many copies are drawn
    /// and the multiple button's text.
    /// </summary>
    bool[] isCyclic;
    Size mapSize;
    MeshCreator meshCreator;
    Color backColor;
    /// <summary>
    /// Maps a normalized value in 0..1 to a vertex colour.
    /// </summary>
    ColorScale colorScale;

    #endregion


    #region Mitglieder: Oberfläche

    private CheckBox btnBlackWhite;
    private Button btnScreenShot;
    private SaveFileDialog dlgScreenShot;
    private ToolTip toolTip;
    private System.ComponentModel.IContainer components;
    private CheckBox btn3D;
    private Button btnCenter;
    private Panel pnlDisplay;
    private CheckBox btnMultiple;

    #endregion


    #region Mitglieder: Navigation

    Cursor rotateCursor;
    /// <summary>
    /// Camera position and look-at point; camX and camY are kept as perpendicular unit right and up
    /// vectors.
    /// </summary>
    Vector3 camPos;
    Vector3 camTarget;
    Vector3 camX;
    Vector3 camY;
    Point mousePos;
    /// <summary>
    /// Set while the right button is held (orbit); moving is set while the left button is held
    /// (pan).
    /// </summary>
    bool rotating;
    bool moving;

    bool is3D;
    bool drawMultiple;
    bool showLabels;
    /// <summary>
    /// View times projection from the last SetupTransformMatrices, used to project label positions
    /// to panel pixels.
    /// </summary>
    Matrix matrix;
    Sprite labels;
    Font labelFont;
    Texture texPoint;

    /// <summary>
    /// Last snapshot passed to Update; the toggle buttons replay it.
    /// </summary>
    ISnapShot snapShot;
    /// <summary>
    /// Label text mapped to a homogeneous position in mesh space. It is always replaced as a whole
    /// through LabelList, never edited in place.
    /// </summary>
    Hashtable labelList;
    ReaderWriterLock labelListLock;

    #endregion

    #region (Öffentliche) Methoden

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="context">Verwendeter Anwendungskontext</param>
    public WinnerMatrix(IApplicationContext context) : base(context)
    {
      device = null;
      mesh = null;
      meshWorld = null;
      meshCreator = MeshCreator.Instance;
      backColor = Color.White;
      colorScale = ColorScale.BlueGreenYellowOrangeRed;

      // Sets navigation state and the initial camera before the controls are built.
      InitNavigation();
      InitializeComponent();

      this.Text = NAME;
    }

    /// <see cref="IVisualization.IsSupported"/>
    public override bool IsSupported(IVisualizationInfo info)
    {
      // A null info is treated as supported.
      if (info == null) return true;

      // Requires at least two neurons per axis because Update divides by Width - 1 and Height - 1.
      return (info.NumDimensions == 2) &&
        (info.Dimensions[0] >= 2) &&
        (info.Dimensions[1] >= 2);
    }

    /// <see cref="IVisualization.Update"/>
    public override void Update(ISnapShot snapShot)
    {
      if (snapShot == null) return;
      // The mesh and its sizes are built only for the first snapshot after a Reset; later calls
      // just store the snapshot.
      if (mesh == null)
      {
        ITopology topology = snapShot.Som.Topology;
        // Array Clone gives this view its own copy of the flags.
        isCyclic = (bool[])topology.IsCyclic.Clone();
        mapSize = new Size(topology.Dimensions[0], topology.Dimensions[1]);
        UpdateBtnMultiple();

        // Scales the map so its width spans about 20 world units whatever the neuron count; 10
        // columns give a factor of 2.
        float sizeFactor = (20.0f / mapSize.Width);
        // The code treats neurons 0 .. Dimensions[0]-1 as the first row, so loc1 ends that row and
        // loc2 is the last neuron overall.
        double[] loc0 = topology.GetLocation(0);
        double[] loc1 = topology.GetLocation(topology.Dimensions[0] - 1);
        double[] loc2 = topology.GetLocation(topology.NumNeurons - 1);
        float sizeX = (float)(loc1[0] - loc0[0]);
        float sizeY = (float)(loc2[1] - loc1[1]);
        // Adds one cell's spacing so the tile size is a full period of the map; with locations
        // 0..9 across 10 columns sizeX becomes 9 + 1, and tiles placed this far apart join
        // without overlap.
        sizeX += sizeX / (mapSize.Width - 1);
        sizeY += sizeY / (mapSize.Height - 1);
        // With 10 columns spaced 1 apart, sizeX is 10, and 10 × factor 2 gives a tile width of 20
        // units.
        meshSize = new SizeF(sizeFactor * sizeX, sizeFactor * sizeY);

        mesh = meshCreator.CreateMatrixMesh(device, topology);
      }
      // Creates the label sprite, font and point texture if needed, and stores the snapshot for
      // the buttons.
      UpdateNavigation(snapShot);
      base.Update(snapShot);
    }

    /// <see cref="IVisualization.DrawDisplay"/>
    public override void DrawDisplay()
    {
      // Nothing is drawn while hidden, because the device is disposed then.
      if (device == null) return;
      try
      {
        device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, backColor, 1.0f, 0);
        device.BeginScene();
          // Transforms are rebuilt every frame because the panel size and the camera may have
          // changed.
          SetupTransformMatrices();
          if (mesh != null) RenderMesh();
          if (showLabels) RenderLabels();
        device.EndScene();
        device.Present();
      }
      catch (Exception err)
      {
        // Drawing errors are logged and not rethrown, so that frame is simply lost.
        Context.ErrorLog.WriteLine(
          "An error occured while drawing visualization.\r\n" +
          "Message: {0}\r\n" +
          "Trace: {1}",
          err.Message, err.StackTrace);
      }
    }

    /// <see cref="IVisualization.CalculateDisplay"/>
    public override void CalculateDisplay(ISnapShot snapShot)
    {
      // Nothing can be written until Update has built the mesh.
      if (mesh == null) return;

      ISom som = snapShot.Som;
      ITopology topology = som.Topology;

      int numNeurons = som.NumNeurons;
      int[] winners = new int[som.Winners.Count];
      for (int i = 0; i < winners.Length; i++) winners[i] = som.Winners[i].Neuron;
      float minVal, maxVal;
      float[] winnerMatrix = CalcWinnerMatrix(snapShot, out minVal, out maxVal);
      // Widens an empty range so the normalization below never divides by zero. If every value is
      // 0.5, min becomes 0 and every neuron maps to 1. If every value is 0, the range 0..1 maps
      // them all to 0.
      if (minVal == maxVal)
      {
        if (maxVal > 0) minVal = 0.0f;
        else if (maxVal < 0) maxVal = 0.0f;
        else
        {
          minVal = 0.0f;
          maxVal = 1.0f;
        }
      }

      CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[numNeurons];
      // Same factor as in Update, so vertex positions match meshSize.
      float sizeFactor = (20.0f / mapSize.Width);
      // Height is used only in 3D. A value of 1 sits at z = -2, toward the camera, which starts at
      // z = -22.5.
      float zFactor = (is3D ? 2.0f : 0.0f);
      for (int i = 0; i < numNeurons; i++)
      {
        // With factors from 0.2 to 1, a neuron outside the radius holds 0 and gives (0 - 0.2) /
        // 0.8 < 0. It is clamped to 0, the same colour as the weakest neighbour.
        float value = (winnerMatrix[i] - minVal) / (maxVal - minVal);
        if (value < 0) value = 0.0f;
        else if (value > 1) value = 1.0f;
        Color color = colorScale.GetColorForValue(value);
        double[] loc = topology.GetLocation(i);
        vertices[i].X = (float)loc[0] * sizeFactor;
        // Y is negated so map rows run downward on screen.
        vertices[i].Y = (float)(-loc[1]) * sizeFactor;
        vertices[i].Z = (-value) * zFactor;
        vertices[i].Color = color.ToArgb();
      }
      if (mesh != null) mesh.SetVertexBufferData(vertices, LockFlags.None);

      // A fresh table is filled and then swapped in through LabelList, so RenderLabels never sees
      // a half-filled one.
      Hashtable labelList = new Hashtable();
      int nameColumn = snapShot.NameColumn;
      for (int i = 0; i < som.Winners.Count; i++)
      {
        // Winner entry i is paired with data-pool row i.
        int n = som.Winners[i].Neuron;
        // W = 1 so the tile translations take effect when Multiply applies a world matrix.
        Vector4 pos = new Vector4(vertices[n].X, vertices[n].Y, vertices[n].Z, 1.0f);
        string text = snapShot.DataPool.Rows[i][nameColumn].ToString();
        // Keyed by name, so rows sharing a name keep only the last row's position.
        labelList[text] = pos;
      }
      LabelList = labelList;
    }

    public override void Reset()
    {
      // Dropping meshWorld as well makes the tile layout be rebuilt with the next mesh.
      if (mesh != null)
      {
        mesh.Dispose();
        mesh = null;
        meshWorld = null;
      }
      // Sprite, font and texture are created together in UpdateNavigation, so one field stands for
      // all three.
      if (labels != null)
      {
        labels.Dispose();
        labels = null;
        labelFont.Dispose();
        labelFont = null;
        texPoint.Dispose();
        texPoint = null;
      }
      // The button handlers update with this snapshot, so the old model's one is dropped.
      snapShot = null;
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

    #region Methoden: 3D

    private void InitRenderDevice()
    {
      // Windowed device with a 16-bit depth buffer for the 3D height view; the screenshot handler
      // reads back buffer 0.
      PresentParameters presentParameters = new PresentParameters();
      presentParameters.Windowed = true;
      presentParameters.SwapEffect = SwapEffect.Copy;
      presentParameters.EnableAutoDepthStencil = true;
      presentParameters.AutoDepthStencilFormat = DepthFormat.D16;
      device = Context.CreateDevice(pnlDisplay, presentParameters);
      // CreateDevice can return null; every drawing path then returns early because device is
      // null.
      if (device == null) return;
      // The handler reapplies render states after each device reset, and is called once here for
      // the initial states.
      device.DeviceReset += new EventHandler(device_DeviceReset);
      device_DeviceReset(device, new EventArgs());
    }

      /// <summary>
      /// Berechnet die so genannte Gewinnermatrix. Dabei entspricht der Wert eines Neurons in der Gewinnermatrix dem
      /// vom aktuellen Gewinnerneuron auf es ausgeübten Einfluss (bestimmt anhand der Nachbarschaftsfunktion).
      /// Neuronen außerhalb des Lernradius erhalten den Wert 0.
      /// </summary>
      /// <param name="snapShot">Aktuelle ISnapShot-Datenstruktur</param>
      /// <param name="minimum">Kleinster berechneter Einfluss</param>
      /// <param name="maximum">Größter berechneter Einfluss</param>
      /// <returns>Werte der Gewinnermatrix je Neuron</returns>
      private float[] CalcWinnerMatrix(ISnapShot snapShot, out float minimum, out float maximum)
    {
      //determine minimum and maximum value of the winner matrix
      ISom som = snapShot.Som;
      ITopology topology = som.Topology;
      ILearnParams learnParams = snapShot.LearnParams;
      int numNeurons = som.NumNeurons;
      // Starts at zero, so neurons outside the learn radius keep the value 0.
      float[] neuronValues = new float[numNeurons];
      float minVal = float.MaxValue;
      float maxVal = float.MinValue;
      // Before any learning step, every value is 0 and the range is fixed at 0..1.
      if (learnParams.LearnSteps == 0)
      {
        minimum = 0.0f;
        maximum = 1.0f;
        return neuronValues;
      }

      // Only the winner of the current data row, CurrentIndex, drives the matrix.
      int winner = som.Winners[snapShot.CurrentIndex].Neuron;
      int[] neighbors;
      double[] distances;
      topology.GetNeighborsAndDistances(winner, learnParams.LearnRadius, out neighbors, out distances);
      // One factor is returned per distance, in the same order as neighbors.
      double[] factors = learnParams.NeighborFunction.GetFactors(learnParams.LearnRadius, distances);
      for (int i = 0; i < neighbors.Length; i++)
      {
        float factor = (float)factors[i];
        neuronValues[neighbors[i]] = factor;
        // Min and max are taken only over neighbours, not over the zeros outside the radius.
        if (factor < minVal) minVal = factor;
        if (factor > maxVal) maxVal = factor;
      }
      
      minimum = minVal;
      maximum = maxVal;
      return neuronValues;
    }

    private void RenderMesh()
    {
      #region Bestimmung der Darstellungsposition
      // Built lazily; Reset and the multiple button clear it to force a rebuild.
      if (meshWorld == null)
      {
        if (drawMultiple)
        {
          // Both axes wrap, so 2 × 2 copies are drawn one period apart. The mesh spans +x and -y
          // from its origin, so these offsets centre the whole block on the origin.
          if (isCyclic[0] && isCyclic[1])
          {
            meshWorld = new Matrix[4];
            meshWorld[0] = Matrix.Translation(-meshSize.Width, meshSize.Height, 0);
            meshWorld[1] = Matrix.Translation(0, meshSize.Height, 0);
            meshWorld[2] = Matrix.Translation(-meshSize.Width, 0, 0);
            meshWorld[3] = Matrix.Translation(0, 0, 0);
          }
          else if (isCyclic[0] && !isCyclic[1])
          {
            meshWorld = new Matrix[2];
            // Only x wraps: two copies side by side, shifted up by half a height to centre them
            // vertically.
            meshWorld[0] = Matrix.Translation(-meshSize.Width, meshSize.Height / 2, 0);
            meshWorld[1] = Matrix.Translation(0, meshSize.Height / 2, 0);
          }
          else if (!isCyclic[0] && isCyclic[1])
          {
            meshWorld = new Matrix[2];
            // Only y wraps: two copies stacked, shifted left by half a width.
            meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height, 0);
            meshWorld[1] = Matrix.Translation(meshSize.Width / -2, 0, 0);
          }
          else
          {
            meshWorld = new Matrix[1];
            // A single copy is centred on the origin by moving it half a width left and half a
            // height up.
            meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height / 2, 0);
          }
        }
        else
        {
          meshWorld = new Matrix[1];
          meshWorld[0] = Matrix.Translation(meshSize.Width / -2, meshSize.Height / 2, 0);
        }
      }
      #endregion

      // The same mesh is drawn once per world matrix.
      foreach (Matrix m in meshWorld)
      {
        device.Transform.World = m;
        mesh.DrawSubset(0);
      }
    }

    delegate void UpdateControls();
    private void UpdateBtnMultiple()
    {
      // Update may run off the UI thread, so the control changes are marshalled through Invoke.
      if (this.InvokeRequired)
      {
        this.Invoke(new UpdateControls(UpdateBtnMultiple));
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
        // No axis wraps: tiling is switched off and the button disabled, and drawMultiple is
        // cleared so RenderMesh uses one copy.
        btnMultiple.Text = "1 x 1";
        btnMultiple.Checked = false;
        btnMultiple.Enabled = false;
        drawMultiple = false;
      }
    }
    #endregion

    #region Ereignishandler

    private void WinnerMatrix_VisibleChanged(object sender, System.EventArgs e)
    {
      // Becoming visible creates the device. Hiding disposes it and resets, so the mesh and label
      // resources are rebuilt on the next Update.
      if (this.Visible)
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
        Reset();
      }
    }

    private void device_DeviceReset(object sender, System.EventArgs e)
    {
      // No culling keeps the mesh visible from behind when orbiting. Lighting is off, so vertex
      // colours show as set, and the z-buffer orders the raised 3D surface.
      device.RenderState.FillMode = FillMode.Solid;
      device.RenderState.CullMode = Cull.None;
      device.RenderState.Lighting = false;
      device.RenderState.ZBufferEnable = true;
    }

    /// <summary>
    /// Creates and lays out the controls; pnlDisplay is the device's render target and carries the
    /// mouse handlers.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      pnlDisplay = new System.Windows.Forms.Panel();
      btnBlackWhite = new System.Windows.Forms.CheckBox();
      btnScreenShot = new System.Windows.Forms.Button();
      dlgScreenShot = new System.Windows.Forms.SaveFileDialog();
      toolTip = new System.Windows.Forms.ToolTip(components);
      btn3D = new System.Windows.Forms.CheckBox();
      btnCenter = new System.Windows.Forms.Button();
      btnMultiple = new System.Windows.Forms.CheckBox();
      SuspendLayout();
      //
      // pnlDisplay
      //
      pnlDisplay.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
                          System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      pnlDisplay.BackColor = System.Drawing.Color.White;
      pnlDisplay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      pnlDisplay.Location = new System.Drawing.Point(8, 8);
      pnlDisplay.Name = "pnlDisplay";
      pnlDisplay.Size = new System.Drawing.Size(256, 256);
      pnlDisplay.TabIndex = 0;
      pnlDisplay.MouseWheel += new System.Windows.Forms.MouseEventHandler(pnlDisplay_MouseWheel);
      pnlDisplay.MouseDown += new System.Windows.Forms.MouseEventHandler(pnlDisplay_MouseDown);
      pnlDisplay.MouseMove += new System.Windows.Forms.MouseEventHandler(pnlDisplay_MouseMove);
      pnlDisplay.Paint += new System.Windows.Forms.PaintEventHandler(pnlDisplay_Paint);
      pnlDisplay.MouseUp += new System.Windows.Forms.MouseEventHandler(pnlDisplay_MouseUp);
      //
      // btnBlackWhite
      //
      btnBlackWhite.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btnBlackWhite.Appearance = System.Windows.Forms.Appearance.Button;
      btnBlackWhite.Location = new System.Drawing.Point(270, 8);
      btnBlackWhite.Name = "btnBlackWhite";
      btnBlackWhite.Size = new System.Drawing.Size(50, 20);
      btnBlackWhite.TabIndex = 4;
      btnBlackWhite.Text = "SW";
      btnBlackWhite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      toolTip.SetToolTip(btnBlackWhite, "Umschalten zwischen Schwarzweiß und Farbe");
      btnBlackWhite.UseVisualStyleBackColor = true;
      btnBlackWhite.CheckedChanged +=
        new System.EventHandler(btnBlackWhite_CheckedChanged);
      //
      // btnScreenShot
      //
      btnScreenShot.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      btnScreenShot.FlatStyle = System.Windows.Forms.FlatStyle.System;
      btnScreenShot.Location = new System.Drawing.Point(270, 244);
      btnScreenShot.Name = "btnScreenShot";
      btnScreenShot.Size = new System.Drawing.Size(50, 20);
      btnScreenShot.TabIndex = 5;
      btnScreenShot.Text = "Foto...";
      toolTip.SetToolTip(btnScreenShot, "Ein Bilschirmfoto abspeichern");
      btnScreenShot.UseVisualStyleBackColor = true;
      btnScreenShot.Click += new System.EventHandler(btnScreenShot_Click);
      //
      // dlgScreenShot
      //
      dlgScreenShot.FileName = "Gewinnermatrix.jpg";
      dlgScreenShot.Filter = "JPEG|*.jpg|PNG|*.png|Bitmap|*.bmp";
      dlgScreenShot.Title = "Bildschirmfoto speichern...";
      //
      // btn3D
      //
      btn3D.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btn3D.Appearance = System.Windows.Forms.Appearance.Button;
      btn3D.Location = new System.Drawing.Point(270, 34);
      btn3D.Name = "btn3D";
      btn3D.Size = new System.Drawing.Size(50, 20);
      btn3D.TabIndex = 6;
      btn3D.Text = "3D";
      btn3D.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      toolTip.SetToolTip(btn3D,
        "Umschalten zwischen zwei- und dreidimensionaler Ansicht");
      btn3D.UseVisualStyleBackColor = true;
      btn3D.CheckedChanged += new System.EventHandler(btn3D_CheckedChanged);
      //
      // btnCenter
      //
      btnCenter.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      btnCenter.FlatStyle = System.Windows.Forms.FlatStyle.System;
      btnCenter.Location = new System.Drawing.Point(270, 218);
      btnCenter.Name = "btnCenter";
      btnCenter.Size = new System.Drawing.Size(50, 20);
      btnCenter.TabIndex = 7;
      btnCenter.Text = "Zentr.";
      toolTip.SetToolTip(btnCenter, "Die Ansicht über der Karte zentrieren");
      btnCenter.UseVisualStyleBackColor = true;
      btnCenter.Click += new System.EventHandler(btnCenter_Click);
      //
      // btnMultiple
      //
      btnMultiple.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btnMultiple.Appearance = System.Windows.Forms.Appearance.Button;
      btnMultiple.Location = new System.Drawing.Point(270, 60);
      btnMultiple.Name = "btnMultiple";
      btnMultiple.Size = new System.Drawing.Size(50, 20);
      btnMultiple.TabIndex = 9;
      btnMultiple.Text = "2 x 2";
      btnMultiple.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      toolTip.SetToolTip(btnMultiple, "Umschalten zwischen einfacher und mehrfacher Darstellung");
      btnMultiple.UseVisualStyleBackColor = true;
      btnMultiple.CheckedChanged += new System.EventHandler(btnMultiple_CheckedChanged);
      //
      // WinnerMatrix
      //
      AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      ClientSize = new System.Drawing.Size(328, 270);
      Controls.Add(btnMultiple);
      Controls.Add(btnCenter);
      Controls.Add(btn3D);
      Controls.Add(btnScreenShot);
      Controls.Add(btnBlackWhite);
      Controls.Add(pnlDisplay);
      VisibleChanged += new System.EventHandler(WinnerMatrix_VisibleChanged);
      ResumeLayout(false);
    }

    #endregion

      #region Methoden: Navigation

      /// <summary>
      /// Label-Liste um Multithread-Zugriff zu gewährleisten
      /// </summary>
      private Hashtable LabelList
      {
          // liest den Wert der Labelliste
          get
          {
              // Stays null if the read lock is not obtained within 100 ms.
              Hashtable result = null;
              // ReaderWriterLock signals a timeout with ApplicationException, which is caught
              // below.
              try
              {
                  // Reader nemen
                  labelListLock.AcquireReaderLock(100);
                  try
                  {
                      // Wert lesen
                      result = labelList;
                  }
                  finally
                  {
                      // Reader verwerfen
                      labelListLock.ReleaseReaderLock();
                  }
              }
              // bei Timeout Fehler protokollieren
              catch (ApplicationException err)
              {
                  Context.ErrorLog.WriteLine(
                    "A timeout occured while trying to read from UMatrix.labelList.\r\n" +
                    "Message: {0}\r\n" +
                    "Trace: {1}",
                    err.Message, err.StackTrace);
              }
              // Wert zurückgeben
              return result;
          }
          //setzt den Wert der Labelliste
          set
          {
              // Writer nehmen
              try
              {
                  // On timeout the new table is not stored and the previous one stays in use.
                  labelListLock.AcquireWriterLock(100);
                  try
                  {
                      // Wert schreiben
                      labelList = value;
                  }
                  finally
                  {
                      // Writer verwerfen
                      labelListLock.ReleaseWriterLock();
                  }
              }
              // bei Timeout Fehler protokollieren
              catch (ApplicationException err)
              {
                  Context.ErrorLog.WriteLine(
                    "A timeout occured while trying to write to UMatrix.labelList.\r\n" +
                    "Message: {0}\r\n" +
                    "Trace: {1}",
                    err.Message, err.StackTrace);
              }
          }
      }

      /// <summary>
      /// Navigation initialisieren
      /// </summary>
      private void InitNavigation()
      {
          mousePos = Point.Empty;
          rotating = false;
          moving = false;

          is3D = false;
          drawMultiple = false;
          showLabels = false;
          // An empty table lets RenderLabels run before the first CalculateDisplay.
          labelList = new Hashtable();
          labelListLock = new ReaderWriterLock();
          snapShot = null;

          try
          {
              // Loaded by a relative path; if loading fails, the error is logged and orbiting
              // keeps the default cursor.
              rotateCursor = new Cursor("resources\\Rotate.cur");
          }
          catch (Exception err)
          {
              Context.ErrorLog.WriteLine(
                "An external cursor could not be loaded.\r\n" +
                "Message: {0}\r\n" +
                "Trace: {1}",
                err.Message, err.StackTrace);
              rotateCursor = null;
          }

          CenterView();
      }

      /// <summary>
      /// Navigation bei Update-Nachricht aktualisieren
      /// </summary>
      /// <param name="snapShot">Aktuelle ISnapShot-Datenstruktur</param>
      private void UpdateNavigation(ISnapShot snapShot)
      {
          // Label resources are created with the current device on the first Update after a Reset.
          if (labels == null)
          {
              labels = new Sprite(device);
              labelFont = meshCreator.GetLabelFont(device);
              texPoint = meshCreator.CreatePointTexture(device);
          }
          this.snapShot = snapShot;
      }
 

      /// <summary>
      /// Transformationsmatrizen für aktuellen Anzeigezustand berechnen
      /// </summary>
      private void SetupTransformMatrices()
      {
          float width = pnlDisplay.Width;
          float height = pnlDisplay.Height;
          // Falls back to an aspect of 1 when the panel is collapsed, avoiding division by zero.
          float aspect = (width == 0 || height == 0) ? 1.0f : width / height;

          Matrix matView = Matrix.LookAtLH(camPos, camTarget, camY);
          // 45° field of view with near plane 1 and far plane 100; TransformCoords relies on this
          // near plane.
          Matrix matProj = Matrix.PerspectiveFovLH((float)(Math.PI / 4), aspect, 1.0f, 100.0f);
          // Identity world for anything drawn here; RenderMesh sets each copy's world matrix
          // itself.
          device.Transform.World = Matrix.Identity;
          device.Transform.View = matView;
          device.Transform.Projection = matProj;
          // Row-vector order, so a point p projects as p · View · Proj.
          matrix = matView * matProj;
      }
 

      /// <summary>
      /// Kamera normalisieren
      /// </summary>
      private void NormalizeCamera()
      {
          // Re-derives up and right from the view direction so they stay perpendicular unit
          // vectors. From the centred camera, camX (1,0,0) × dir (0,0,22.5) = (0,-22.5,0). Scaling
          // by -1/22.5 gives camY (0,1,0), and camY × dir normalizes back to camX (1,0,0).
          Vector3 dirR = camTarget - camPos;
          camY = Vector3.Cross(camX, dirR);
          camY *= -1 / camY.Length();
          camX = Vector3.Cross(camY, dirR);
          camX *= 1 / camX.Length();
      }
 

      /// <summary>
      /// Labels anzeigen
      /// </summary>
      private void RenderLabels()
      {
          if (labels == null) return;
          // Sprites are sorted by texture and alpha-blended.
          labels.Begin(SpriteFlags.SortTexture | SpriteFlags.AlphaBlend);
          // The table is read once through the lock; the local reference is then iterated without
          // holding it.
          Hashtable labelList = LabelList;

          // Each label is drawn once per tile, matching the copies of the mesh.
          foreach (Matrix m in meshWorld)
          {
              foreach (DictionaryEntry entry in labelList)
              {
                  string text = (string)entry.Key;
                  Vector4 pos = (Vector4)entry.Value;
                  pos = Multiply(pos, m);
                  Point p = TransformCoords(pos);
                  // An empty point signals that the position lies at or before the near plane.
                  if (p.IsEmpty) continue;
                  DrawLabel(text, p);
              }
          }
          labels.End();
      }

      private void DrawLabel(string text, Point pos)
      {
          // Draws the point marker 2 px up and left of the projected position.
          labels.Draw2D(texPoint, PointF.Empty, 0, new PointF(pos.X - 2, pos.Y - 2), Color.White);
          Color colorFore = meshCreator.FrontColor;
          Color colorBack = meshCreator.BackColor;
          Rectangle rect = labelFont.MeasureString(labels, text, DrawTextFormat.NoClip, colorFore);
          // Four copies in the back colour, offset by one pixel left, right, up and down around
          // (X+7, Y-5), outline the text drawn last in the front colour.
          rect.Location = new Point(pos.X + 7, pos.Y - 6);
          labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, colorBack);
          rect.Location = new Point(pos.X + 6, pos.Y - 5);
          labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, colorBack);
          rect.Location = new Point(pos.X + 8, pos.Y - 5);
          labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, colorBack);
          rect.Location = new Point(pos.X + 7, pos.Y - 4);
          labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, colorBack);
          rect.Location = new Point(pos.X + 7, pos.Y - 5);
          labelFont.DrawText(labels, text, rect, DrawTextFormat.NoClip, colorFore);
      }


      /// <summary>
      /// Ansicht auf Koordinatenursprung stellen
      /// </summary>
      private void CenterView()
      {
          // Camera 22.5 units in front of the origin on -z, looking at the centred map.
          camPos = new Vector3(0, 0, -22.5f);
          camTarget = new Vector3(0, 0, 0);
          camX = new Vector3(1, 0, 0);
          camY = new Vector3(0, 1, 0);
      }

      /// <summary>
      /// Koordinaten umrechnen
      /// </summary>
      /// <param name="vec">Vektor der umzurechnenden Koordinaten</param>
      /// <returns>Ergebnispunkt</returns>
      private Point TransformCoords(Vector4 vec)
      {
          // After projection, Z ≤ 0 means the point is at or in front of the near plane, including
          // behind the camera.
          Vector4 pos = Multiply(vec, matrix);
          if (pos.Z <= 0) return Point.Empty;

          // Perspective divide, then mapping -1..1 to 0..1 with y flipped. x/w = 0 lands on pixel
          // 128 of a 256-wide panel.
          float x = (pos.X / pos.W + 1.0f) / 2.0f;
          float y = (1.0f - pos.Y / pos.W) / 2.0f;
          int width = pnlDisplay.Width;
          int height = pnlDisplay.Height;
          return new Point((int)Math.Round(width * x), (int)Math.Round(height * y));
      }

      /// <summary>
      /// Vektor mit Matrix multiplzieren
      /// </summary>
      /// <param name="vec">Zu multiplizierender Vektor</param>
      /// <param name="mat">Matrix</param>
      /// <returns>Vektor v • M</returns>
      private Vector4 Multiply(Vector4 vec, Matrix mat)
      {
          // Full 4D row-vector product, keeping W for the perspective divide in TransformCoords.
          Vector4 result = new Vector4();
          result.X = vec.X * mat.M11 + vec.Y * mat.M21 + vec.Z * mat.M31 + vec.W * mat.M41;
          result.Y = vec.X * mat.M12 + vec.Y * mat.M22 + vec.Z * mat.M32 + vec.W * mat.M42;
          result.Z = vec.X * mat.M13 + vec.Y * mat.M23 + vec.Z * mat.M33 + vec.W * mat.M43;
          result.W = vec.X * mat.M14 + vec.Y * mat.M24 + vec.Z * mat.M34 + vec.W * mat.M44;
          return result;
      }

      #endregion

      #region Ereignishandler

      // Panel neu zeichnen
      private void pnlDisplay_Paint(object sender, PaintEventArgs e)
      {
          DrawDisplay();
      }

      /// <summary>
      /// Mausklick im Zeichenbereich
      /// </summary>
      private void pnlDisplay_MouseDown(object sender, MouseEventArgs e)
      {
          // Left button pans and right button orbits; any other button cancels both.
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
              default:
                  moving = false;
                  rotating = false;
                  break;
          }
          // Focus lets the panel receive mouse wheel events.
          pnlDisplay.Focus();
          DrawDisplay();
      }

      /// <summary>
      /// Drehrad im Zeichenbereich
      /// </summary>
      private void pnlDisplay_MouseWheel(object sender, MouseEventArgs e)
      {
          // Each wheel event moves the camera one unit along the view direction, whatever the
          // delta's size; a negative delta backs away.
          Vector3 dirR = camTarget - camPos;
          Vector3 dirRn = Vector3.Normalize(dirR);
          if (e.Delta < 0) dirRn = -dirRn;
          camPos += dirRn;
          // Stops closer than 3 units. From distance 3.5 a step would reach 2.5, so the camera is
          // placed back at 3 along the original direction.
          if (Vector3.Subtract(camTarget, camPos).LengthSq() < 9.0f)
            camPos = camTarget - (3.0f * Vector3.Normalize(dirR));
          DrawDisplay();
      }

      /// <summary>
      /// Maustaste im Zeichenbereich losgelassen
      /// </summary>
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
      /// Mausbewegung im Zeichenbereich
      /// </summary>
      private void pnlDisplay_MouseMove(object sender, MouseEventArgs e)
      {
          if (!moving && !rotating) return;
          // Pixel deltas since the last event; mousePos is updated so each move applies only its
          // own step.
          float x = e.X - mousePos.X;
          float y = e.Y - mousePos.Y;
          mousePos = new Point(e.X, e.Y);

          if (moving)
          {
              // Pan distance is the fraction of the panel crossed times the distance to the
              // target. With distance 22.5, dragging 128 px on a 256 px panel moves 11.25 units.
              x /= pnlDisplay.Width;
              y /= pnlDisplay.Height;
              Vector3 dirD = camTarget - camPos;
              float length = dirD.Length();
              Vector3 dirX = length * camX;
              // Up is negated because screen y grows downward.
              Vector3 dirY = -length * camY;
              camPos -= (x * dirX) + (y * dirY);
              // Position and target shift together, so the view direction is unchanged and the
              // scene follows the mouse.
              camTarget -= (x * dirX) + (y * dirY);
          }

          if (rotating)
          {
              // Dragging the full panel width or height turns by π radians.
              float angleY = (float)(Math.PI * x / (pnlDisplay.Width));
              float angleX = (float)(Math.PI * y / (pnlDisplay.Height));
              Vector3 dirR = camTarget - camPos;
              Matrix matRotOrbitX = Matrix.RotationAxis(camX, angleX);
              Matrix matRotOrbitY = Matrix.RotationAxis(camY, angleY);
              // Horizontal drag turns about up and vertical drag about right. The camera is placed
              // back on the orbit around the target and the axes are re-orthogonalized.
              dirR.TransformCoordinate(matRotOrbitY);
              dirR.TransformCoordinate(matRotOrbitX);
              camX.TransformCoordinate(matRotOrbitY);
              camY.TransformCoordinate(matRotOrbitX);
              camPos = camTarget - dirR;
              NormalizeCamera();
          }
          DrawDisplay();
      }

      // Bildschirmfoto
      private void btnScreenShot_Click(object sender, EventArgs e)
      {
          if (dlgScreenShot.ShowDialog() != DialogResult.OK) return;
          ImageFileFormat format;
          // FilterIndex is 1-based and follows the order of the filter string.
          switch (dlgScreenShot.FilterIndex)
          {
              case 1: format = ImageFileFormat.Jpg; break;
              case 2: format = ImageFileFormat.Png; break;
              case 3: format = ImageFileFormat.Bmp; break;
              default: format = ImageFileFormat.Jpg; break;
          }
          Surface target = device.GetBackBuffer(0, 0, BackBufferType.Mono);
          // The back buffer surface is disposed even if saving fails.
          try { SurfaceLoader.Save(dlgScreenShot.FileName, format, target); } finally { target.Dispose(); }
      }


      private void btnCenter_Click(object sender, EventArgs e)
      {
          CenterView();
          DrawDisplay();
      }


      private void btnBlackWhite_CheckedChanged(object sender, EventArgs e)
      {
          // Replays the stored snapshot through Update so the new scale can take effect; with no
          // snapshot yet, Update returns at once.
          colorScale =
            btnBlackWhite.Checked ? ColorScale.BlackWhite :
            ColorScale.BlueGreenYellowOrangeRed;
          Update(snapShot);
          DrawDisplay();
      }


      private void btn3D_CheckedChanged(object sender, EventArgs e)
      {
          // The height factor is read from is3D in CalculateDisplay.
          is3D = btn3D.Checked;
          Update(snapShot);
          DrawDisplay();
      }

      private void btnMultiple_CheckedChanged(object sender, EventArgs e)
      {
          drawMultiple = btnMultiple.Checked;
          // Clearing meshWorld makes RenderMesh rebuild the tile layout for the new setting.
          meshWorld = null;
          Update(snapShot);
          DrawDisplay();
      }
      #endregion
  }
}
