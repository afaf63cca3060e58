/*
 * Builds Direct3D geometry and textures for drawing a neuron topology: a wire mesh or raw buffers
 * from neighbor pairs, a filled triangle mesh for grid-shaped topologies, a colored unit box, a
 * flat line grid, and a small point sprite texture. A single shared instance, created on first
 * access through Instance, holds the front and back colors that the point texture and callers use.
 * Each method takes the caller's Device, creates its resources in the managed pool or system
 * memory, and hands ownership to the caller.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;

using Font = Microsoft.DirectX.Direct3D.Font;

namespace Sombrero.DefaultPlugIn.Gui {
	public class MeshCreator {
		/// <summary>
		/// Stays null until Instance is first read; the constructor is private, so Instance is the
		/// only way to get an object.
		/// </summary>
		private static MeshCreator instance;
		private Color colFront;
		private Color colBack;

		private MeshCreator() {
			colFront = Color.White;
			colBack = Color.FromArgb(48, 48, 48);
		}

		#region Properties
		public static MeshCreator Instance {
			get {
				if(instance == null) {
					instance = new MeshCreator();
				}
				return instance;
			}
		}

		public Color FrontColor {
			get { return colFront; }
		}

		public Color BackColor {
			get { return colBack; }
		}
		#endregion

		/// <summary>
		/// Creates a new 14-unit-high semibold Arial font on each call, so the caller owns and
		/// disposes every font it gets.
		/// </summary>
		public Font GetLabelFont(Device device) {
			return new Font(device, 14, 0, FontWeight.SemiBold, 0,
				false, CharacterSet.Default, Precision.Default, FontQuality.Default,
				PitchAndFamily.DefaultPitch, "Arial");
		}

		/// <summary>
		/// Vertex positions and colors are left at their defaults here. Only the index buffer
		/// carries the topology's edges.
		/// </summary>
		public Mesh CreateWireMesh(Device device, ITopology topology) {
			Mesh mesh;
			int numNeurons = topology.NumNeurons;
			int numLines = 0;
			// Create buffers
			CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[numNeurons];
			ArrayList iList = new ArrayList();
			// Get all neurons
			for(int i = 0; i < topology.NumNeurons; i++) {
				// Get all neighbors
				int[] neighbors = topology.GetNeighbors(i, false);
				// Keeping only neighbors with a larger index visits each undirected edge once. If
				// 0 and 1 are neighbors, only neuron 0's pass adds the triple 0,1,0.
				foreach(int x in neighbors) {
					// Draw only upper triangle matrix
					if(x > i) {
						// Save vertices in buffer
						iList.AddRange(new ushort[] { (ushort)i, (ushort)x, (ushort)i });
						// Counts the triples, which become the mesh's face count.
						numLines++;
					}
				}
			}
			// Convert indices to ushort array
			ushort[] indices = (ushort[])iList.ToArray(typeof(ushort));
			// Create mesh
			mesh = new Mesh(numLines, numNeurons, MeshFlags.SystemMemory | MeshFlags.Managed |
				MeshFlags.WriteOnly, VertexFormats.Position | VertexFormats.Diffuse, device);
			mesh.SetVertexBufferData(vertices, LockFlags.Discard);
			mesh.SetIndexBufferData(indices, LockFlags.Discard);
			return mesh;
		}

		public int CreateWireMesh(Device device, ITopology topology,
				out VertexBuffer vertices, out IndexBuffer indices) {
			// Holds one vertex per neuron. This method does not write any vertex data into it.
			VertexBuffer vertexBuffer = new VertexBuffer(
				typeof(CustomVertex.PositionColored), topology.NumNeurons, 
				device, Usage.None, VertexFormats.Position | VertexFormats.Diffuse, Pool.Managed);
			ArrayList iList = new ArrayList();
			// Create wire triangles
			// Get all neurons
			for(int i = 0; i < topology.NumNeurons; i++) {
				// Get all neighbors
				int[] neighbors = topology.GetNeighbors(i, false);
				// Same x > i filter as the mesh overload, but each edge adds just the two indices
				// i and x, a line-list pair.
				foreach(int x in neighbors) {
					// Draw only upper triangle matrix
					if(x > i) {
						// Save vertices in buffer
						iList.AddRange(new ushort[] { (ushort)i, (ushort)x});
					}
				}
			}
			// Convert indices to ushort array
			ushort[] indicesArray = (ushort[])iList.ToArray(typeof(ushort));
			iList.Clear();			
			// Create index buffer
			IndexBuffer indexBuffer = new IndexBuffer(
				typeof(ushort), indicesArray.Length, device, Usage.None, Pool.Managed);
			indexBuffer.SetData(indicesArray, 0, LockFlags.None);
			// Return buffers
			vertices = vertexBuffer;
			indices = indexBuffer;
			// Each edge added two indices, so this is the edge count. Neurons 0-1 and 1-2 give 4
			// indices and return 2.
			return indicesArray.Length / 2;
		}

		/// <summary>
		/// Returns null for any topology that is not one of the four grid types, or that has more
		/// than 0x8000 neurons. Callers must handle a null result.
		/// </summary>
		public Mesh CreateMatrixMesh(Device device, ITopology topology) {
			Mesh mesh = null;
			if(topology is Matrix2DTopology || topology is TorusTopology
				|| topology is HexagonTopology || topology is HexTorusTopology) 
			{
				
				if(topology.NumNeurons > 0x00008000) {
					return mesh;
				}				
				// The first two dimensions are the columns (x) and rows (y) of the grid. Neuron
				// indices run row by row, so neuron row*x+col is at that row and column.
				ushort x = (ushort)topology.Dimensions[0];
				ushort y = (ushort)topology.Dimensions[1];
				int numNeurons = topology.NumNeurons;
				// Each cell between four neighboring neurons becomes two triangles. A 3 by 2 grid
				// has 2*1 cells, which gives 4 triangles and 12 indices.
				int numPolygons = (x - 1) * (y - 1) * 2;
				// Create indices (3 * num of polygons)
				ushort[] indices = new ushort[numPolygons * 3];
				// Create vertices (num of neurons)
				CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[numNeurons];
				// Set the vertices position and color
				for(int i = 0; i < numNeurons; i++) {
					double[] p = topology.GetLocation(i);
					vertices[i].X = (float)p[0];
					// Negating Y puts increasing row locations downward on screen.
					vertices[i].Y = (float)-p[1];
					vertices[i].Z = 0;
					vertices[i].Color = 0;
				}
				// Set indices to create polygons
				ushort k, k2, a, a2;
				int j = 0;
				// order of points is setting positions!
				for(ushort row = 0; row < y - 1; row++) {
					// k and k2 are the cell's top-left and top-right corners, and a and a2 are the
					// corners one row below. For row 0 of a 3-wide grid they are 0, 1, 3 and 4.
					k = (ushort)(row * x);
					k2 = (ushort)(k + 1);
					a = (ushort)(k + x);
					a2 = (ushort)(a + 1);
					for(ushort col = 0; col < x - 1; col++) {
						// On hexagon grids the diagonal that splits each cell depends only on the
						// row. Even rows use k-a2, odd rows use k2-a, which follows the shifted
						// rows.
						if(topology is HexagonTopology || topology is HexTorusTopology) {
							if(row % 2 == 0) {
								indices[j++] = a2;
								indices[j++] = k;
								indices[j++] = k2;
								indices[j++] = a2;
								indices[j++] = a;
								indices[j++] = k;
							} else {
								indices[j++] = a;
								indices[j++] = k;
								indices[j++] = k2;
								indices[j++] = a2;
								indices[j++] = a;
								indices[j++] = k2;
							}
						} else { // we are using square lattice
							// On square grids the diagonal alternates like a checkerboard. Even
							// col+row splits the cell along k2-a, odd along k-a2.
							if((col + row) % 2 == 0) {
								indices[j++] = a;
								indices[j++] = k;
								indices[j++] = k2;
								indices[j++] = a2;
								indices[j++] = a;
								indices[j++] = k2;
							} else {
								indices[j++] = a2;
								indices[j++] = k;
								indices[j++] = k2;
								indices[j++] = a2;
								indices[j++] = a;
								indices[j++] = k;
							}
						}
						// Moves all four corners one column to the right, keeping them in step
						// with col.
						k++;
						k2++;
						a++;
						a2++;
					}
				}
				// Create mesh
				mesh = new Mesh(numPolygons, numNeurons, MeshFlags.SystemMemory | MeshFlags.Managed |
					MeshFlags.WriteOnly, VertexFormats.Position | VertexFormats.Diffuse, device);
				mesh.SetVertexBufferData(vertices, LockFlags.Discard);
				mesh.SetIndexBufferData(indices, LockFlags.Discard);
			}
			return mesh;
		}

		public Mesh CreateBox(Device device, int topColor, int bottomColor) {
			// Create mesh
			int numVertices = 8;
			// A box has six faces, each split into two triangles.
			int numPolygons = 12;
			ushort[] indices = new ushort[numPolygons * 3];
			CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[numVertices];

			// The box spans -0.5 to 0.5 in X and Z and 0 to 1 in Y. Vertices 0-3 form the top at
			// Y=1 and 4-7 the bottom at Y=0, so colors blend from top to bottom along the sides.
			vertices[0].Position = new Vector3(0.5f, 1, -0.5f);
			vertices[0].Color = topColor;
			vertices[1].Position = new Vector3(-0.5f, 1, -0.5f);
			vertices[1].Color = topColor;
			vertices[2].Position = new Vector3(-0.5f, 1, 0.5f);
			vertices[2].Color = topColor;
			vertices[3].Position = new Vector3(0.5f, 1, 0.5f);
			vertices[3].Color = topColor;
			vertices[4].Position = new Vector3(0.5f, 0, -0.5f);
			vertices[4].Color = bottomColor;
			vertices[5].Position = new Vector3(-0.5f, 0, -0.5f);
			vertices[5].Color = bottomColor;
			vertices[6].Position = new Vector3(-0.5f, 0, 0.5f);
			vertices[6].Color = bottomColor;
			vertices[7].Position = new Vector3(0.5f, 0, 0.5f);
			vertices[7].Color = bottomColor;

			// Six faces in order: top, the -Z side, the +Z side, the -X side, the +X side, and the
			// bottom. Each face uses two triangles.
			indices[0] = 0;
			indices[1] = 1;
			indices[2] = 2;
			indices[3] = 0;
			indices[4] = 2;
			indices[5] = 3;
			indices[6] = 4;
			indices[7] = 5;
			indices[8] = 1;
			indices[9] = 4;
			indices[10] = 1;
			indices[11] = 0;
			indices[12] = 6;
			indices[13] = 7;
			indices[14] = 3;
			indices[15] = 6;
			indices[16] = 3;
			indices[17] = 2;
			indices[18] = 5;
			indices[19] = 6;
			indices[20] = 2;
			indices[21] = 5;
			indices[22] = 2;
			indices[23] = 1;
			indices[24] = 7;
			indices[25] = 4;
			indices[26] = 0;
			indices[27] = 7;
			indices[28] = 0;
			indices[29] = 3;
			indices[30] = 5;
			indices[31] = 4;
			indices[32] = 6;
			indices[33] = 4;
			indices[34] = 7;
			indices[35] = 6;

			Mesh mesh = new Mesh(numPolygons, numVertices, MeshFlags.SystemMemory | MeshFlags.Managed |
				MeshFlags.WriteOnly, VertexFormats.Position | VertexFormats.Diffuse, device);
			mesh.SetVertexBufferData(vertices, LockFlags.Discard);
			mesh.SetIndexBufferData(indices, LockFlags.Discard);

			return mesh;
		}

		/// <summary>
		/// Makes a line list on the Y=0 plane. It has height+1 lines running along X and width+1
		/// lines running along Z, with two vertices per line. Width 2 and height 1 give 10
		/// vertices, or 5 lines.
		/// </summary>
		public VertexBuffer CreateLineList(Device device, int width, int height, int color) {
			// Create vertex buffer
			VertexBuffer vBuf = new VertexBuffer(
				typeof(CustomVertex.PositionColored), 2 * (width + 1) + 2 * (height + 1), device,
				Usage.None, VertexFormats.Position | VertexFormats.Diffuse, Pool.Managed);
			// Lock returns the buffer's vertices for writing. The Unlock below must follow before
			// the buffer can be used for drawing.
			CustomVertex.PositionColored[] vertices = 
				(CustomVertex.PositionColored[])vBuf.Lock(0, LockFlags.None);
			// First row
			Vector3 offset = new Vector3((float)(width + 1) / -2, 0f, (float)(height + 1) / 2);
			int index = 0;
			// With height 1, the offset Z is 1, so the lines lie at Z=1 and Z=0. With width 2, the
			// offset X is -1.5, so each line runs from X=-1.5 to X=0.5.
			for(int i = 0; i < height + 1; i++) {
				vertices[index].Position = new Vector3(0, 0, -i) + offset;
				vertices[index++].Color = color;
				vertices[index].Position = new Vector3(width, 0, -i) + offset;
				vertices[index++].Color = color;
			}
			for(int i = 0; i < width + 1; i++) {
				vertices[index].Position = new Vector3(i, 0, 0) + offset;
				vertices[index++].Color = color;
				vertices[index].Position = new Vector3(i, 0, -height) + offset;
				vertices[index++].Color = color;
			}
			vBuf.Unlock();
			return vBuf;
		}

		public Texture CreatePointTexture(Device device) {
			// A 4 by 4 image: the four corners stay transparent, the center 2 by 2 uses the front
			// color, and the remaining edge pixels use the back color, giving a small rounded dot.
			Bitmap b = new Bitmap(4, 4, PixelFormat.Format32bppArgb);
			for(int y = 0; y < 4; y++) {
				for(int x = 0; x < 4; x++) {
					b.SetPixel(x, y, Color.Transparent);
				}
			}
			b.SetPixel(1, 0, colBack);
			b.SetPixel(2, 0, colBack);
			b.SetPixel(0, 1, colBack);
			b.SetPixel(1, 1, colFront);
			b.SetPixel(2, 1, colFront);
			b.SetPixel(3, 1, colBack);
			b.SetPixel(0, 2, colBack);
			b.SetPixel(1, 2, colFront);
			b.SetPixel(2, 2, colFront);
			b.SetPixel(3, 2, colBack);
			b.SetPixel(1, 3, colBack);
			b.SetPixel(2, 3, colBack);
			Texture texture = new Texture(device, b, Usage.None, Pool.Managed);
			// The texture is already created from the bitmap, so the bitmap can be released.
			b.Dispose();
			return texture;
		}
	}
}
