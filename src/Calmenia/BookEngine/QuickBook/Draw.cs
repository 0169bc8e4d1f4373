using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Collections.Generic;


using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	public class Draw : MonoBehaviour
	{
		private static Vector3 mCanvasTextureSizeInPixel = new Vector3(1024.0f, 768f, 0f);

		private const float MIN_DIST_BETWEEN_POINTS = 10.0f;
		private const int MIN_NUM_OF_POINT_IN_POLYGON = 5;
		private const int MAX_NUM_OF_POINT_IN_POLYGON = 200;

		private IDraw mListener = null;

		private bool mStopDrawing = true;
		private Vector3 startVertex = Vector3.zero;

		public Color mToolColor = Color.red;

		private Color mResetColor = new Color(0.543f, 0.979f, 1.0f, 0.0f);
		private Texture2D mUnSavedTexture;
		private Texture2D mSavedTexture;
		public float mOffsetX = 0;
		public float mOffsetY = 0;

		private Vector3 mTextureSizeInPixel = Vector3.zero;

		private Vector3 mLastClickedMousePosition = Vector3.zero;
		private Vector3 endVertex;

		private bool mIsUnSavedCanvasDirty = true;

		private bool mIsDebugging = false;

		public bool editingNewHotspot;

		private List<Vector2> mPolygonList = null;

		private Color[] mColorArray = {
									   new Color(1f, 0f, 0f, 0.5f),
									   new Color(0f, 0f, 1f, 0.5f),
									   new Color(0f, 1f, 0f, 0.5f),
									   new Color(1f, 1f, 0f, 0.5f),
									   new Color(1f, 0f, 1f, 0.5f),
									   new Color(0f, 1f, 1f, 0.5f),
									   new Color(1f, 1f, 1f, 0.5f),
									   new Color(0f, 0f, 0f, 0.5f),
									   new Color((float)132 / (float)255, (float)16 / (float)255, (float)16 / (float)255, 0.5f),
									   new Color((float)17 / (float)255, (float)192 / (float)255, (float)70 / (float)255, 0.5f),
									   new Color((float)242 / (float)255, (float)25 / (float)255, (float)229 / (float)255, 0.5f),
									   new Color((float)121 / (float)255, (float)191 / (float)255, (float)217 / (float)255, 0.5f),
									   new Color((float)211 / (float)255, (float)188 / (float)255, (float)64 / (float)255, 0.5f),
									   new Color((float)18 / (float)255, (float)214 / (float)255, (float)193 / (float)255, 0.5f),
									   new Color((float)22 / (float)255, (float)58 / (float)255, (float)241 / (float)255, 0.5f),
									   new Color((float)59 / (float)255, (float)137 / (float)255, (float)12 / (float)255, 0.5f),
									   new Color((float)135 / (float)255, (float)83 / (float)255, (float)0 / (float)255, 0.5f),
									   new Color((float)18 / (float)255, (float)255 / (float)255, (float)0 / (float)255, 0.5f),
									   };

		private int mColorIndex = 0;
		private bool[] mIsColorDrawn = null;
		private bool mIsSavedCanvasDirty = false;

		private void MyDebug(string s)
		{
			if (mIsDebugging)
				Debug.Log(s);
		}

		void Start()
		{
			InitDrawnColorStatus();
			ResetCanvas();
		}

		private void InitDrawnColorStatus()
		{
			mIsColorDrawn = new bool[mColorArray.Length];
			for (int i = 0; i < mColorArray.Length; i++)
			{
				mIsColorDrawn[i] = false;
			}
		}

		/// <summary>
		/// This donates if current color has been used as mask of hot spot. No need to bother about
		/// so far we track the same  uses of colors done
		/// </summary>
		/// <param name="c"></param>
		/// <param name="flag"></param>
		public void UpdateMaskColorDrawnStatus(Color c, bool flag)
		{
			if (mIsColorDrawn == null)
			{
				InitDrawnColorStatus();
			}

			for (int i = 0; i < mColorArray.Length; i++)
			{
				// Matches on red, green and blue only, since the mask colours all share alpha 0.5.
				if (c.r == mColorArray[i].r && c.g == mColorArray[i].g && c.b == mColorArray[i].b)
				{
					mIsColorDrawn[i] = flag;
					return;
				}
			}
			Debug.LogError("Could not find color " + c);
		}

		public void SetListener(IDraw listener)
		{
			mListener = listener;
		}


		public enum DrawingTool
		{
			First,
			Polygon,
			Last,
		}

		//--- Mask color related methods

		// Call this whenever drawing is over, to make sure colors
		public bool setNextToolColor(int index)
		{
			// Picks the first colour not yet used as a mask; the index argument is not read.
			for (int i = 0; i < mColorArray.Length; i++)
			{
				if (false == mIsColorDrawn[i])
				{
					setToolColor(i);
					return true;
				}
			}
			return false;
		}

		public void ResetToolColor()
		{
			InitDrawnColorStatus();
			setToolColor(0);
		}

		private void setToolColor(int index)
		{
			mToolColor = mColorArray[index];
			mColorIndex = index;

		}

		public int GetToolColorIndex()
		{
			return mColorIndex;
		}

		public Color getToolColor()
		{
			return mToolColor;
		}


		//--- End of： Mask color related methods


		private Vector3 GetCanvasPointFromScreenPoint(Vector3 p)
		{
			Vector3 pCanvasPoint = p;

			// Maps screen pixels to canvas pixels: with a 512 by 384 on-screen texture and a 1024
			// by 768 canvas, a click 100 pixels right of mOffsetX lands at canvas x 200.
			pCanvasPoint.x = (p.x - mOffsetX) * (mCanvasTextureSizeInPixel.x / mTextureSizeInPixel.x);
			pCanvasPoint.y = (p.y - mOffsetY) * (mCanvasTextureSizeInPixel.y / mTextureSizeInPixel.y);
			return pCanvasPoint;
		}


		private Vector3 GetScreenPointFromCanvasPoint(Vector3 p)
		{
			Vector3 pScreen = p;

			pScreen.x = p.x * (mTextureSizeInPixel.x / mCanvasTextureSizeInPixel.x) + mOffsetX;
			pScreen.y = p.y * (mTextureSizeInPixel.y / mCanvasTextureSizeInPixel.y) + mOffsetY;
			return pScreen;
		}

		private Vector3 GetGLPointFromScreenPoint(Vector2 p)
		{
			return GetGLPointFromScreenPoint(new Vector3(p.x, p.y, 0f));
		}

		private Vector3 GetGLPointFromScreenPoint(Vector3 p)
		{
			// GL.LoadOrtho expects coordinates from 0 to 1, so screen pixels are divided by the
			// screen size.
			p.x = p.x / Screen.width;
			p.y = p.y / Screen.height;
			p.z = 0f;
			return p;
		}

		private Vector3 GetGLPointFromCanvasPoint(Vector2 p)
		{
			return GetGLPointFromScreenPoint(GetScreenPointFromCanvasPoint(p));
		}




		private void HighLightPoint(Vector3 p)
		{
			Vector3 shiftedP = GetScreenPointFromCanvasPoint(p);
			float size = 2.0f;
			renderer.material.SetPass(0);
			GL.LoadOrtho();
			GL.Begin(GL.LINES);
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(0.0f, 2.0f * size, 0.0f)));
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(-1.0f * size, -1.0f * size, 0.0f)));
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(-1.0f * size, -1.0f * size, 0.0f)));
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(size, -1.0f * size, 0.0f)));
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(size, -1.0f * size, 0.0f)));
			GL.Vertex(GetGLPointFromScreenPoint(shiftedP + new Vector3(0.0f, 2.0f * size, 0.0f)));
			GL.End();
		}


		private void HighLightPoints()
		{
			if (mPolygonList == null || mPolygonList.Count <= 0)
				return;

			if (mIsDebugging)
			{
				for (int i = 0; i < mPolygonList.Count; i++)
				{
					HighLightPoint(mPolygonList[i]);
				}
			}


			if (mPolygonList.Count > 1)
			{
				SetPassMaterial();
				GL.LoadOrtho();

				GL.Begin(GL.LINES);
				GL.Color(mToolColor);

				for (int i = 0; i < mPolygonList.Count - 1; i++)
				{
					GL.Vertex(GetGLPointFromCanvasPoint(mPolygonList[i]));
					GL.Vertex(GetGLPointFromCanvasPoint(mPolygonList[i + 1]));
				}

				GL.End();
			}
		}

		private void SetPassMaterial()
		{
			GameObject p = GameObject.Find("PageGO");
			if (null == p)
			{
				Debug.Log("PageGO not found");
				return;
			}

			p.renderer.material.SetPass(0);

		}

		private void OnGUI()
		{
			if (mPolygonList != null && mPolygonList.Count > 2 && startVertex != Vector3.zero)
			{
				GL.PushMatrix();
				SetPassMaterial();
				GL.LoadOrtho();

				GL.Begin(GL.LINES);
				GL.Vertex(startVertex);
				GL.Vertex(endVertex);
				GL.End();

				GL.PopMatrix();
			}

			//Highlight user interactiion points (points drawn in UI with mouse)
			HighLightPoints();
		}

		//-------------- Mouse event handling code

		private bool IsFarEnough(Vector2 p1, Vector2 p2)
		{
			// We are measuring distance in UI, on screen points
			float dist = Mathf.Sqrt((p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y));

			if (dist > MIN_DIST_BETWEEN_POINTS)
				return true;

			return false;
		}

		private bool IsMouseClickedInsidedCanvas(Vector2 mouse)
		{
			bool ret = false;
			MyDebug("clicked = " + mouse);

			mouse.y = mouse.y - (mOffsetY); //Should be base of the canvas

			// Need to offset the drawn pixels since left off area does not need be "0" always
			mouse.x = mouse.x - (mOffsetX);

			{
				if (0 < mouse.x && mouse.x < mTextureSizeInPixel.x && 0 < mouse.y && mouse.y < mTextureSizeInPixel.y)
				{
					MyDebug("mTextureSizeInPixel = " + mTextureSizeInPixel);
					MyDebug("mCanvasTextureSizeInPixel = " + mCanvasTextureSizeInPixel);
					ret = true;
				}
			}

			return ret;
		}

		private void AddPointToPolygon(Vector3 point)
		{
			mPolygonList.Add(point);

			// Once more than 200 points are collected the drawing is finished as if the mouse had
			// been lifted; points added afterwards still extend the list.
			if (mPolygonList.Count > MAX_NUM_OF_POINT_IN_POLYGON)
			{
				PageEditor.EnableAllButtons();
				mListener.OnHotSpotDrawingDone();
			}
		}

		private void MouseIsDraggedWhilePressed(Vector2 mouse)
		{
			// A press that began outside the canvas has no outline to extend.
			if (IsMouseClickedInsidedCanvas(mouse) == false || mPolygonList == null)
				return;

			// Distance is compared in canvas pixels, so a point is kept only when more than 10
			// canvas pixels from the last one, which also bounds how fast the list grows.
			if (IsFarEnough(mPolygonList[mPolygonList.Count - 1], GetCanvasPointFromScreenPoint(mouse)) == false)
				return;

			MyDebug("Got " + mPolygonList.Count + " " + GetCanvasPointFromScreenPoint(mouse));
			endVertex = GetGLPointFromScreenPoint(mouse);
			AddPointToPolygon(GetCanvasPointFromScreenPoint(mouse));
		}

		private void MouseIsJustPressed(Vector2 mouse)
		{
			MyDebug("Mouse press is just pressed");
			if (IsMouseClickedInsidedCanvas(mouse) == false)
				return;

			ClearPolygon();
			mPolygonList = new List<Vector2>();
			AddPointToPolygon(GetCanvasPointFromScreenPoint(mouse));
			startVertex = GetGLPointFromScreenPoint(mouse);

			PageEditor.DisableAllButtons();
		}

		private void MousePressIsLifted(Vector2 mouse)
		{
			MyDebug("Mouse press is lifted");
			// A release outside the canvas drops the outline without touching the textures.
			if (IsMouseClickedInsidedCanvas(mouse) == false || mPolygonList == null)
			{
				mPolygonList = null;
				return;
			}

			// The release point is added without the 200-point check, since the release itself
			// finishes the drawing below.
			mPolygonList.Add(GetCanvasPointFromScreenPoint(mouse));
			endVertex = GetGLPointFromScreenPoint(mouse);

			// Fewer than five points counts as an accidental click; the unsaved texture is
			// restored from the saved one.
			if (mPolygonList.Count < MIN_NUM_OF_POINT_IN_POLYGON)
			{
				MyDebug("Discarding : There are " + mPolygonList.Count + " points");
				mIsUnSavedCanvasDirty = true;
				DiscardUnsavedChanges();
			}
			else
			{
				MyDebug("Drawn " + mPolygonList.Count + " points");
				mListener.OnHotSpotDrawingDone();
			}
		}

		void Update()
		{
			if (mStopDrawing)
				return;

			// if left mouse button is pressed
			if (Input.GetKeyDown("mouse 0"))
			{
				MouseIsJustPressed(Input.mousePosition);
			}
			else if (Input.GetMouseButton(0))
			{
				MouseIsDraggedWhilePressed(Input.mousePosition);
			}
			else if (Input.GetKeyUp("mouse 0"))
			{
				// Buttons are re-enabled before handling the release, so they come back even when
				// the release is ignored.
				PageEditor.EnableAllButtons();            
				MousePressIsLifted(Input.mousePosition);
			}
		}
		//-------------- End of ---- Mouse event handling code


		public void SetTextureSizeInPixel(Vector3 textureSize)
		{
			mTextureSizeInPixel = textureSize;
		}

		public bool IsDrawingModeEnabled()
		{
			return (!mStopDrawing);
		}


		public void SetDrawingMode(bool flag)
		{
			Debug.Log("Setting drawing mode to " + flag);
			mStopDrawing = !flag;
		}

		public void SaveAndExit()
		{
			DeleteTextures();
		}

		//-------------- Reset texture related methods

		/// <summary>
		/// Reset the canvas textures, as color red for all colors, so that naming editor shows only.
		/// </summary>
		public void ResetCanvasColor()
		{
			ResetCanvasColor(Color.red, mResetColor, true);
		}

		public void ResetCanvasColor(Color fromColor)
		{
			ResetCanvasColor(fromColor, mResetColor, false);
		}


		public void ResetCanvasColor(Color fromColor, Color toColor, bool resetall)
		{
			Debug.Log("Reseting unsaved texture to color " + toColor);
			Color[] pixels = mUnSavedTexture.GetPixels();

			for (int i = 0; i < mUnSavedTexture.width; i++)
			{
				for (int j = 0; j < mUnSavedTexture.height; j++)
				{
					if (resetall == true)
					{
						pixels[mUnSavedTexture.width * j + i] = toColor;
					}
					else
						if (pixels[mUnSavedTexture.width * j + i] == fromColor)
						{
							pixels[mUnSavedTexture.width * j + i] = toColor;
						}
				}
			}

			mUnSavedTexture.SetPixels(pixels);
			mUnSavedTexture.Apply();
			mIsUnSavedCanvasDirty = true;

			UpdateMaskColorDrawnStatus(fromColor, false);
		}

		public void SetCanvasAsDirty()
		{
			mIsUnSavedCanvasDirty = true;
		}

		public void ResetCanvas()
		{
			MyDebug("ResetCanvas");
			DeleteTextures();
			if (renderer.material.mainTexture == null)
			{
				renderer.material.mainTexture = new Texture2D((int)mCanvasTextureSizeInPixel.x, (int)mCanvasTextureSizeInPixel.y, TextureFormat.ARGB32, false);
			}
			// The unsaved texture is the one the renderer shows, so drawing into it is visible at
			// once.
			mUnSavedTexture = renderer.material.mainTexture as Texture2D;
			if (mIsUnSavedCanvasDirty)
			{
				ResetCanvasColor();
			}

			// The canvas size is taken from the actual texture, so later conversions and fills
			// follow any texture assigned from outside.
			mCanvasTextureSizeInPixel = new Vector3(renderer.material.mainTexture.width, renderer.material.mainTexture.height, 0);
		}
		//-------------- End of ---- Reset texture related methods

		public void SaveChanges()
		{
			// The saved copy is made lazily from the displayed texture and then kept as the undo
			// point.
			if (mSavedTexture == null)
			{
				mSavedTexture = CreateTexture(renderer.material.mainTexture as Texture2D);
			}

			CopyTexture(mUnSavedTexture, mSavedTexture);

			mIsUnSavedCanvasDirty = false;
			mIsSavedCanvasDirty = false;
		}

		public void SaveChanges(Texture2D tex)
		{
			// Loads an external mask into the displayed texture and then makes it the saved state
			// as well.
			CopyTexture(tex, renderer.material.mainTexture as Texture2D);
			mUnSavedTexture = renderer.material.mainTexture as Texture2D;
			mIsSavedCanvasDirty = true;

			SaveChanges();
		}

		public void DiscardUnsavedChanges()
		{
			ClearPolygon();

			MyDebug("Discarding the changes: Created instant of mSavedTexture");
			if (mSavedTexture != null)
			{
				// Undo copies the saved pixels back; with no save yet the canvas is rebuilt and
				// cleared.
				CopyTexture(mSavedTexture, mUnSavedTexture);
			}
			else
			{
				ResetCanvas();
			}
			mIsUnSavedCanvasDirty = false;
		}

		private void CopyTexture(Texture2D source, Texture2D dest)
		{
			MyDebug("Reseting unsaved texture");
			Color[] pixels = source.GetPixels();
			dest.SetPixels(pixels);
			dest.Apply();
		}

		private Texture2D CreateTexture(Texture2D t)
		{
			return Instantiate(t) as Texture2D;
		}

		private void DestroyTexture(Texture2D t)
		{
			if (t == null)
			{
				return;
			}
			MyDebug("Destroying texture = " + t.name);
			Destroy(t);
			t = null;
		}

		private void DeleteTextures()
		{
			if (mSavedTexture != null)
			{
				MyDebug("Destoring saved");
				Destroy(mSavedTexture);
				mSavedTexture = null;
			}
			if (mUnSavedTexture != null)
			{
				MyDebug("Destroying unsaved");
				Destroy(mUnSavedTexture);
				mUnSavedTexture = null;
			}

			// Dropping the material reference before unloading lets Unity free the destroyed
			// textures.
			renderer.material.mainTexture = null;

			Resources.UnloadUnusedAssets();
		}

		public void SaveTextureAsPng(string filename)
		{
			// Only the saved texture is exported; unsaved strokes are not written to the file.
			if (mSavedTexture == null)
			{
				MyDebug("Nothing to save");
				return;
			}
			byte[] bytes = mSavedTexture.EncodeToPNG();

			string directory = Path.GetDirectoryName(filename);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);
			File.WriteAllBytes(filename, bytes);
		}

		private static int TrimCordinate(float x, int min, int max)
		{
			int x0 = (int)Mathf.Round(x);

			if (x0 < min) { x0 = min; }
			if (x0 > max) { x0 = max; }

			return x0;
		}

		private static void PlotPoint(int x0, int y0, int lenx, int minx, int miny, Color col, Color[] pixels)
		{
			pixels[(y0 - miny) * lenx + (x0 - minx)] = col;
		}

		private static void PlotPoints(int x0, int y0, int lenx, int minx, int miny, Color col, Color[] pixels)
		{
			PlotPoint(x0, y0, lenx, minx, miny, col, pixels);
			PlotPoint(x0 + 1, y0, lenx, minx, miny, col, pixels);
			PlotPoint(x0, y0 + 1, lenx, minx, miny, col, pixels);
			PlotPoint(x0 - 1, y0, lenx, minx, miny, col, pixels);
			PlotPoint(x0, y0 - 1, lenx, minx, miny, col, pixels);
			PlotPoint(x0 + 1, y0 + 1, lenx, minx, miny, col, pixels);
			PlotPoint(x0 + 1, y0 - 1, lenx, minx, miny, col, pixels);
			PlotPoint(x0 - 1, y0 + 1, lenx, minx, miny, col, pixels);
			PlotPoint(x0 - 1, y0 - 1, lenx, minx, miny, col, pixels);
		}

		private static Texture2D DrawLine(Vector2 from, Vector2 to, Color col, Texture2D tex)
		{
			// Clamping to width, not width minus one, still lets an end point sit one pixel past
			// the texture edge.
			int x0 = TrimCordinate(from.x, 0, tex.width);
			int y0 = TrimCordinate(from.y, 0, tex.height);
			int x1 = TrimCordinate(to.x, 0, tex.width);
			int y1 = TrimCordinate(to.y, 0, tex.height);

			// The above code defines a bound
			// the boundary can be seen as  (0, 0), (minx, miny)
			int mareginOfError = 3;
			int lenx = Mathf.Abs(x1 - x0) + 2 * mareginOfError;
			int leny = Mathf.Abs(y1 - y0) + 2 * mareginOfError;
			int minx = Mathf.Min(x0, x1) - mareginOfError;
			int miny = Mathf.Min(y0, y1) - mareginOfError;

			Color[] pixels = tex.GetPixels(minx, miny, lenx, leny, 0);


			float incx, incy, incxy;
			float dx = Mathf.Abs(x1 - x0);
			float dy = Mathf.Abs(y1 - y0);

			if (x0 < x1)
				incx = 1;
			else
				incx = -1;

			if (y0 < y1)
				incy = 1;
			else
				incy = -1;

			// Bresenham error term: steps in x when twice the error exceeds minus dy, in y when it
			// is below dx.
			incxy = dx - dy;

			while (true)
			{
				PlotPoints(x0, y0, lenx, minx, miny, col, pixels);

				if (x0 == x1 && y0 == y1) break;

				float incx2 = 2 * incxy;

				if (incx2 > -dy)
				{
					incxy -= dy;
					x0 = (int)(x0 + incx);
				}

				if (x0 == x1 && y0 == y1)
				{
					PlotPoints(x0, y0, lenx, minx, miny, col, pixels);
					break;
				}

				if (incx2 < dx)
				{
					incxy += dx;
					y0 = (int)(y0 + incy);
				}
			}

			tex.SetPixels(minx, miny, lenx, leny, pixels, 0);
			tex.Apply();
			return tex;
		}

		public bool IsAnythingDrawn()
		{
			if (mPolygonList == null)
				return false;
			if (mPolygonList.Count > 1)
			{
				MyDebug("Count is " + mPolygonList.Count);
				return true;
			}
			if (mPolygonList.Count == 1)
			{
				MyDebug("Polygon count is one, ignoring");
			}

			return false;
		}

		public void FillPolygon()
		{
			FillPolygon(mPolygonList.ToArray(), mToolColor, mUnSavedTexture);
			ClearPolygon();
		}

		private void ClearPolygon()
		{
			MyDebug("Clearing polygon");
			if (mPolygonList != null)
			{
				mPolygonList.Clear();
				mPolygonList = null;
			}
		}

		public static void FillPolygon(
			Vector2[] ppts,
			Color fill_color,
			Texture2D baseTexture)
		{
			// One edge bucket per canvas row, sized from the canvas height at call time, so a
			// polygon point with y at or beyond that height would index past the array.
			Edge[] edges = new Edge[(int)mCanvasTextureSizeInPixel.y];
			Edge active;

			PointCoordinates[] pts = new PointCoordinates[ppts.Length];
			for (int i = 0; i < ppts.Length; i++)
			{
				pts[i] = new PointCoordinates();
				pts[i].x = ppts[i].x;
				pts[i].y = ppts[i].y;
			}

			// This code provides the original polygon fill procedure, the only difference is we always have one color
			for (int i = 0; i < (int)mCanvasTextureSizeInPixel.y; i++)
			{
				edges[i] = new Edge();
				edges[i].next = null;
			}

			buildEdgeList(ppts.Length, pts, edges);

			active = new Edge();
			active.next = null;



			Color[] newScanLine = new Color[(int)mCanvasTextureSizeInPixel.x];
			for (int u = 0; u < newScanLine.Length; u++)
			{
				newScanLine[u] = fill_color;
			}

			for (int i = 0; i < (int)mCanvasTextureSizeInPixel.y; i++)
			{
				/* Fill in n+1'th scan line */

				buildActiveList(i, active, edges);
				if (active.next != null)
				{
					fillScan(i, active, fill_color, baseTexture, newScanLine);
					/*  update the active list for the next scan line, removes all edges from active where 
					 *  scan = topY (all edges which have been processed), update x_int for the remaining edges */
					updateActiveList(i, active);

					/*  resort the list, only when an edge has been processed it is necessary to resort, 
					 *  bubble sort is great for this as the list is almost sorted */
					resortActiveList(active);
				}
			}

			baseTexture.Apply();
		}

		/*
		  * yNext(k, int , pts [ ]) returns the maximum scan point the current edge crosses.
		 */
		private static int yNext(int k, int cnt, PointCoordinates[] pts)
		{
			int j;
			if ((k + 1) > (cnt - 1))
			{
				j = 0;
			}
			else
			{
				j = k + 1;
			}

			// Skips over runs of points at the same height to find the y of the next
			// non-horizontal vertex; if every point has the same y this loop never ends.
			while (pts[k].y == pts[j].y)
			{
				if ((j + 1) > (cnt - 1))
				{
					j = 0;
				}
				else
				{
					j++;
				}
			}

			return ((int)pts[j].y);
		}


		/* insertEdge(list, edge)
		 
	      
	 * accepts an edge to be inserted into the linked list *edge, which is a point to an Edge which is the
	 * head of the linked list.
	 * 
	 * This function traverses the list and compares the xIntersectemnt value of each edge, it places the edge
	 * edge into the list when the the x value is less than that of the one it is comparing with, also adjusting
	 * all the pointers either side of the new edge
	 
		*/

		private static void insertEdge(Edge list, Edge edge)
		{
			// Inserts after any edges with equal x, so equal intersections keep their arrival
			// order.
			Edge p, q = list;

			p = q.next;

			while (p != null)
			{
				if (edge.xIntersect < p.xIntersect)
				{
					p = null;
				}
				else
				{
					q = p;
					p = p.next;
				}
			}

			edge.next = q.next;
			q.next = edge;

		}

		private static void makeEdgeRec(
										PointCoordinates lower,
										PointCoordinates upper,
										int yComp,//the maximum scan line an edge can cross
										Edge edge,
										Edge[] edges)
		{
			// Horizontal edges never reach here because the caller skips equal y, so this division
			// cannot be by zero.
			edge.dxPerScan = (upper.x - lower.x) / (upper.y - lower.y);
			edge.xIntersect = lower.x;

			// When the upper end is not a local maximum the edge is shortened by one scan line, so
			// the shared vertex is counted once rather than twice by the two edges meeting there.
			if (upper.y < yComp)
			{
				edge.yUpper = ((int)(upper.y - 1));
			}
			else
			{
				edge.yUpper = ((int)(upper.y));
			}
			insertEdge(edges[(int)(lower.y)], edge);
		}

		/* buildEdgeList(cnt, int, pts[], Edge, edges[])
		 
		  * accepts a list if points describing a polygon
		 
		 
		 * using these points an algorithm calculates the related edges required to fill between these points,
		 * these edges are then orginised by the scan line they are required for and placed in the array edges
		 * 
		 * scan lines are croseed according to the endpoints of the edges, this is where the yCreep = 1 pixel 
		 * difference it seems.

	

		*/


		private static void buildEdgeList(int cnt, PointCoordinates[] pts, Edge[] edges)
		{
			Edge edge;
			PointCoordinates v1 = new PointCoordinates();
			PointCoordinates v2 = new PointCoordinates();

			// Seeds the previous y from the second-to-last point, so a polygon needs at least two
			// points or this index goes negative.
			int yPrev = (int)pts[cnt - 2].y;
			v1.x = pts[cnt - 1].x;
			v1.y = pts[cnt - 1].y;
			for (int i = 0; i < cnt; i++)
			{
				v2 = pts[i];

				if (v1.y != v2.y)
				{
					edge = new Edge();

					if (v1.y < v2.y)
					{
						makeEdgeRec(v1, v2, yNext(i, cnt, pts), edge, edges);
					}
					else
					{
						makeEdgeRec(v2, v1, yPrev, edge, edges);
					}
				}
				yPrev = (int)v1.y;
				v1 = v2;
			}

		}




		//cycle through the edge list for the given scan line
		//edges are measured from the points where each angle meets another
		//dont touch edges which are not required on the current scan line - i presume to speed things up

		/// <summary>
		/// Builds an active linked list, for current scanline
		/// </summary>
		/// <param name="scan"></param>
		/// <param name="active"></param>
		/// <param name="edges"></param>
		private static void buildActiveList(int scan, Edge active, Edge[] edges)
		{
			Edge q;
			for (Edge p = edges[scan].next; p != null; p = q)
			{
				q = p.next;
				insertEdge(active, p);
			}
		}




		/* fillScan(scan, active, fill_color, baseTexture, newScanLine) 
		  * 
		  * used to fill the actual lines on the texture,         
		 * scans the active linked list
		 * when edge.next is null we are at the end of the scan line and the loop should be exited.
		 
		*/
		private static void fillScan(int scan, Edge active, Color fill_color, Texture2D baseTexture, Color[] newScanLine)
		{
			// Fills between consecutive pairs of active edges, first with second, third with
			// fourth, so the list must hold edges in x order, which resortActiveList keeps.
			for (Edge edge = active.next; edge != null && edge.next != null; )
			{
				Edge edge2 = edge.next;

				int xFrom = (int)edge.xIntersect;
				int xTo = (int)edge2.xIntersect; ;

				if (xFrom > xTo)
				{
					//swap
					int temp = xFrom;
					xFrom = xTo;
					xTo = temp;
				}

				// Width is xTo minus xFrom, so the right edge pixel itself is not filled; the
				// shared scan line buffer is always at least as wide as the canvas.
				baseTexture.SetPixels(xFrom, scan, xTo - xFrom, 1, newScanLine, 0);

				edge = edge2.next;
			}

		}


		//deletes the edge after the current one
		private static void deleteAfter(Edge q)
		{
			Edge p = q.next;
			q.next = p.next;
		}


		/*  updateActiveList(scan, active)
		 * 
		 * used to remove edges from the active list when yUpper = the current scan line
		 * also adjusts xIntersect for all edges as required 
		 
		 * scanline is an int coresponding to the Y scan line
		 * xIntersect alters the horizontal position of where the scan line will cross the next edge it encounters
		*/
		private static void updateActiveList(int scan, Edge active)
		{
			Edge q = active;
			Edge p = active.next;
			while (p != null)
			{
				// Edges whose top has been reached are unlinked here; the others advance their x
				// by the slope so the next row sees the new intersection.
				if (scan >= p.yUpper)
				{
					p = p.next;
					deleteAfter(q);
				}
				else
				{
					p.xIntersect = p.xIntersect + p.dxPerScan;
					q = p;
					p = p.next;

				}

			}
		}

		/* resortActiveList(active)
		 
       *accepts the active edge list
	   * this list is currently not sorted becasue the xIntersect has been altered in some cases
	   * so this list needs to be made sorted again
	   * one of the strengths of the buble sort applies here as the majority of the list will be sorted already
	   * we also need only to check until no swap is required
	   
	   * This is achieved by detaching the list from its head then resorting the list
	   * the head then points to a newly ordered list.

	   */
		private static void resortActiveList(Edge active)
		{
			Edge q;
			Edge p = active.next;

			// Detaches the whole list and re-inserts each edge in order, which restores sorting
			// after the x values were stepped.
			active.next = null;

			while (p != null)
			{
				q = p.next;
				insertEdge(active, p);
				p = q;
			}


		}



		public class Edge
		{
			public int yUpper;
			public float xIntersect;
			public float dxPerScan;
			public Edge next;
		}

		public class PointCoordinates
		{
			public float x;
			public float y;
			public PointCoordinates()
			{
				x = 0.0f;
				y = 0.0f;
			}
		}

		public class LineCoordinates
		{
			private float x_1;
			private float y_1;
			private float x_2;
			private float y_2;


			private LineCoordinates()
			{
				x_1 = 0.0f;
				y_1 = 0.0f;
				x_2 = 0.0f;
				y_2 = 0.0f;
			}
			private LineCoordinates(float x1, float y1, float x2, float y2)
			{
				x_1 = x1;
				y_1 = y1;
				x_2 = x2;
				y_2 = y2;
			}
		}
	}
}
