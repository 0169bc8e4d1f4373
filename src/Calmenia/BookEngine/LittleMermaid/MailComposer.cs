using System;
using UnityEngine;

namespace Calmenia.BookEngine.LittleMermaid
{
	/// <summary>
	/// The phone's mail composer, reached through its Java class; the result comes back to the
	/// listener object's OnMailComposerFinished.
	/// </summary>
	public class MailComposer
	{
		private AndroidJavaObject _mailComposerObject = null;

		public static bool CanSendMail()
		{
			return true;
		}

		/// <summary>
		/// A composer that already exists is dropped first, so at most one is held at a time.
		/// </summary>
		public void CreateMailComposer(string listener)
		{
			DeleteMailComposer();

			_mailComposerObject = new AndroidJavaObject("com.calmenia.bookengine.littlemermaid.DalviZaLittleMermaidMailComposer");
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			_mailComposerObject.Call("setActivity", jc.GetStatic<AndroidJavaObject>("currentActivity"));
			if (!String.IsNullOrEmpty(listener))
			{
				_mailComposerObject.Call("setListener", listener);
			}
		}

		public void DeleteMailComposer()
		{
			_mailComposerObject = null;
		}

		public void SetTo(string to)
		{
			_mailComposerObject.Call("setTo", to);
		}

		public void SetSubject(string subject)
		{
			_mailComposerObject.Call("setSubject", subject);
		}

		public void SetBody(string body)
		{
			_mailComposerObject.Call("setBody", body);
		}

		public void ShowMailComposer()
		{
			_mailComposerObject.Call("showMailComposer");
		}
	}
}
