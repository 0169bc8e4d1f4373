/*
 * Scoped setters for GUI.enabled, GUI.depth and GUI.color, meant for using blocks: the constructor
 * saves the current value and applies the new one, and Dispose restores the saved value.
 */
using UnityEngine;
using System;

internal class UnityGuiEnabledSaver : IDisposable {
	private bool origEnabled;
	/// <summary>
	/// Without an argument the value is only saved, so changes made inside the block are undone.
	/// </summary>
	public UnityGuiEnabledSaver() : this(GUI.enabled) {}
	public UnityGuiEnabledSaver(bool newEnabled) {
		origEnabled = GUI.enabled;
		GUI.enabled = newEnabled;
	}
	public void Dispose() {
		GUI.enabled = origEnabled;
	}
}

internal class UnityGuiDepthSaver : IDisposable {
	private int origDepth;
	public UnityGuiDepthSaver() : this(GUI.depth) {}
	public UnityGuiDepthSaver(int newDepth) {
		origDepth = GUI.depth;
		GUI.depth = newDepth;
	}
	public void Dispose() {
		GUI.depth = origDepth;
	}
}

internal class UnityGuiColorSaver : IDisposable {
	private Color origColor;
	public UnityGuiColorSaver() : this(GUI.color) {}
	public UnityGuiColorSaver(Color newColor) {
		origColor = GUI.color;
		GUI.color = newColor;
	}
	public void Dispose() {
		GUI.color = origColor;
	}
}
