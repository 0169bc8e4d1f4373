// Stand-in of the TextFx text-effect component. Its text is laid out as one quad per letter in one
// mesh; playing the animation fades the letters in one after another. The listener hears the audio
// load, the start and end of the animation, and the voice start and stop.
using System.Collections.Generic;
using UnityEngine;

public class LetterSetup
{
	/// <summary>The word the letter belongs to, counted from 0.</summary>
	public int m_word_index;
	/// <summary>The letter's quad: vertex 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.</summary>
	public Mesh m_mesh;
}

public class EffectManager : MonoBehaviour
{
	public string m_text = "";
	/// <summary>The voice's word timing, entries "word begin end" (seconds) separated by the two characters \n.</summary>
	public string m_sync_data = "";
	public float m_character_size = 1f;
	public float m_letter_delay = 0.05f;
	public float m_letter_fade = 0.5f;

	public TextFxListener listener;
	public LetterSetup[] m_letters = new LetterSetup[0];
	/// <summary>All letters' quads, four vertices per letter in letter order.</summary>
	public Mesh m_mesh;

	float m_opacity = 1f;
	bool m_playing;
	bool m_started;
	float m_play_time;
	/// <summary>Seconds since the animation started; negative before the first play.</summary>
	float m_anim_time = -1f;

	void Awake()
	{
		BuildLetters();
	}

	void BuildLetters()
	{
		var letters = new List<LetterSetup>();
		var vertices = new List<Vector3>();
		var triangles = new List<int>();
		float w = m_character_size / 2f, h = m_character_size;
		float x = 0f, y = 0f;
		int word = 0;
		bool gap = false;
		foreach (char c in m_text)
		{
			if (char.IsWhiteSpace(c))
			{
				gap = letters.Count > 0;
				if (c == '\n') { x = 0f; y -= h; }
				else x += w;
				continue;
			}
			if (gap) { word++; gap = false; }
			Vector3[] quad = { new Vector3(x, y - h, 0f), new Vector3(x, y, 0f), new Vector3(x + w, y, 0f), new Vector3(x + w, y - h, 0f) };
			var letterMesh = new Mesh();
			letterMesh.vertices = quad;
			letterMesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
			letterMesh.RecalculateBounds();
			letters.Add(new LetterSetup { m_word_index = word, m_mesh = letterMesh });
			int v = vertices.Count;
			vertices.AddRange(quad);
			triangles.AddRange(new[] { v, v + 1, v + 2, v, v + 2, v + 3 });
			x += w;
		}
		m_letters = letters.ToArray();
		m_mesh = new Mesh();
		m_mesh.vertices = vertices.ToArray();
		m_mesh.triangles = triangles.ToArray();
		var colors = new Color[vertices.Count];
		for (int i = 0; i < colors.Length; i++)
			colors[i] = Color.white;
		m_mesh.colors = colors;
		m_mesh.RecalculateBounds();
		ApplyAlpha();

		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		if (GetComponent<MeshRenderer>() == null)
			gameObject.AddComponent<MeshRenderer>();
		filter.mesh = m_mesh;
	}

	/// <summary>Sets each letter's alpha from the animation time, keeping the colors listeners set.</summary>
	void ApplyAlpha()
	{
		if (m_mesh == null)
			return;
		Color[] colors = m_mesh.colors;
		for (int i = 0; i < colors.Length; i++)
		{
			float shown = m_anim_time < 0f ? 0f : Mathf.Clamp01((m_anim_time - (i / 4) * m_letter_delay) / m_letter_fade);
			colors[i].a = shown * m_opacity;
		}
		m_mesh.colors = colors;
	}

	float AnimationLength { get { return System.Math.Max(0, m_letters.Length - 1) * m_letter_delay + m_letter_fade; } }

	public void Load(bool is_loaded_from_file, bool is_customized)
	{
		if (listener != null)
			listener.TextFxLoadAudio(this, is_loaded_from_file, is_customized);
	}

	/// <summary>Starts the letters' fade-in after the delay, from hidden.</summary>
	public void PlayAnimation(float delay)
	{
		m_playing = true;
		m_started = false;
		m_play_time = Time.time + delay;
		m_anim_time = -1f;
		ApplyAlpha();
	}

	void Update()
	{
		if (!m_playing || Time.time < m_play_time)
			return;
		if (!m_started)
		{
			m_started = true;
			if (listener != null)
				listener.TextFxStarted(this);
		}
		m_anim_time = Time.time - m_play_time;
		ApplyAlpha();
		if (m_anim_time >= AnimationLength)
		{
			m_playing = false;
			if (listener != null)
				listener.TextFxStopped(this);
		}
	}

	public void SetTextOpacity(float opacity)
	{
		m_opacity = opacity;
		ApplyAlpha();
	}

	public void StartVoice()
	{
		if (listener != null)
			listener.TextFxStartVoice(this);
	}

	public void StopVoice()
	{
		if (listener != null)
			listener.TextFxStopVoice(this);
	}
}
