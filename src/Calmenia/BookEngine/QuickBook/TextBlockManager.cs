using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook
{
	/// <summary>
	/// Holds the page editor's text blocks while a page is edited. In text mode the keyboard takes
	/// a new block's text (the menu's "Add text" button asks for another, a tap on a block edits it),
	/// and the listener hears each captured text with the block's index. Positions are kept as
	/// "page(Xpx, Ypx)" of the block's local position.
	/// </summary>
	public class TextBlockManager : MonoBehaviour, IQBCaptureText
	{
		private PageEditor mPageEditor;
		private ITextBlockManager mListener;
		private QBCaptureText mCaptureText;

		private List<GameObject> mBlocks = new List<GameObject>();
		private List<TextBlock> mBlockData = new List<TextBlock>();
		private bool mTextMode = false;
		private bool mMenuShown = true;
		/// <summary>The block whose text the keyboard is taking; -1 for a new one.</summary>
		private int mEditingIndex = -1;

		void Awake()
		{
			mCaptureText = gameObject.AddComponent<QBCaptureText>();
			mCaptureText.SetListener(this);
		}

		void Update()
		{
			if (!mTextMode || mCaptureText.IsKeyboardEnable() || !Input.GetMouseButtonDown(0))
			{
				return;
			}
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && mBlocks.Contains(hit.collider.gameObject))
			{
				mEditingIndex = mBlocks.IndexOf(hit.collider.gameObject);
				mCaptureText.InitKeyboard(hit.collider.gameObject.GetComponent<TextMesh>().text);
			}
		}

		void OnGUI()
		{
			if (mTextMode && mMenuShown && !mCaptureText.IsKeyboardEnable() && GUI.Button(new Rect(10, 10, 120, 40), "Add text"))
			{
				mEditingIndex = -1;
				mCaptureText.InitKeyboard();
			}
		}

		void IQBCaptureText.OnInputDone(string input)
		{
			if (mEditingIndex == -1)
			{
				mEditingIndex = mBlocks.Count;
				AddBlock(new TextBlock(), Vector3.zero);
			}
			mBlocks[mEditingIndex].GetComponent<TextMesh>().text = input;
			if (mListener != null)
			{
				mListener.OnTextBlockCaptured(input, mEditingIndex);
			}
			mEditingIndex = -1;
		}

		private void AddBlock(TextBlock data, Vector3 localPosition)
		{
			GameObject block = new GameObject("TextBlock" + mBlocks.Count);
			block.tag = "text";
			block.AddComponent<TextMesh>();
			block.AddComponent<MeshRenderer>();
			block.AddComponent<BoxCollider>();
			block.transform.parent = transform;
			block.transform.localPosition = localPosition;
			mBlocks.Add(block);
			mBlockData.Add(data);
		}

		public void setPageEditor(PageEditor pageEditor)
		{
			mPageEditor = pageEditor;
		}

		public void SetListener(ITextBlockManager listener)
		{
			mListener = listener;
		}

		/// <summary>Opens the keyboard for a new block when turned on; closes it when turned off.</summary>
		public void SetTextMode(bool on)
		{
			mTextMode = on;
			mCaptureText.SetTextCaptureMode(on);
			if (on)
			{
				mEditingIndex = -1;
				mCaptureText.InitKeyboard();
			}
		}

		public void SaveInputToFile(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		public void loadTextBlock(TextBlock textBlock)
		{
			Position position = textBlock.position != null ? new Position(textBlock.position) : new Position("page(0px, 0px)");
			AddBlock(textBlock, new Vector3(position.x, position.y, 0f));
			mBlocks[mBlocks.Count - 1].GetComponent<TextMesh>().text = textBlock.text_lines != null ? string.Join("\n", textBlock.text_lines.ToArray()) : string.Empty;
		}

		/// <summary>Returns the blocks with their current text and position, and removes them.</summary>
		public List<TextBlock> saveAndResetTextBlocks()
		{
			List<TextBlock> saved = new List<TextBlock>();
			for (int i = 0; i < mBlocks.Count; i++)
			{
				TextBlock data = mBlockData[i];
				Vector3 p = mBlocks[i].transform.localPosition;
				data.text_lines = new List<string>(mBlocks[i].GetComponent<TextMesh>().text.Split('\n'));
				data.position = "page(" + p.x + "px, " + p.y + "px)";
				saved.Add(data);
			}
			DeleteAllTextBlocks();
			return saved;
		}

		public void DeleteAllTextBlocks()
		{
			foreach (GameObject block in mBlocks)
			{
				Destroy(block);
			}
			mBlocks.Clear();
			mBlockData.Clear();
			mEditingIndex = -1;
		}

		public void hideMenu()
		{
			mMenuShown = false;
		}

		public void showMenu()
		{
			mMenuShown = true;
		}
	}
}
