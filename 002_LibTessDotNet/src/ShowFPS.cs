/*
 * Shows a frame-rate readout in the lower-right corner of the screen. Update counts frames and,
 * once more than 0.2 s of real time has passed, turns the count into FPS and milliseconds per
 * frame; OnGUI draws the latest text on each GUI pass.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour {

	public Font m_font;
	int m_frames = 0;
	float m_lastInterval;
	long m_framesFromStart = 0;

	float m_updateInterval = 0.2f;
	/// <summary>
	/// Set once in the field initializer, so a later change of screen size does not move or resize
	/// the label.
	/// </summary>
	Rect m_rect = new Rect(0.8f*Screen.width, 0.8f*Screen.height, 0.2f * Screen.width, 0.2f * Screen.height);
	string m_text = string.Empty;

	// Use this for initialization
	void Start () {
		// Real time since startup ignores Time.timeScale, so the readout stays correct when the
		// game is slowed or paused.
		m_lastInterval = Time.realtimeSinceStartup;
		m_frames = 0;
		m_framesFromStart = 0;
	}
	
	void OnDisable() {
	}
	
	// Update is called once per frame
	void Update () {
		float timeNow = Time.realtimeSinceStartup;
		++m_frames;
		++m_framesFromStart;
		
		if (timeNow > m_lastInterval + m_updateInterval)
		{
			// Example: 12 frames over 0.25 s give 48 FPS and 1000 / 48 = 20.8 ms.
			float fps = m_frames / (timeNow - m_lastInterval);
			// The floor of 0.00001 keeps the division finite if fps is ever zero.
			float ms = 1000.0f / Mathf.Max(fps, 0.00001f);
			m_text = "FPS: " + fps.ToString("f2") + " (" + ms.ToString("f1")+"ms)";
            
            // смотрим размер экрана для отладки
            m_text += "\n" + Screen.width.ToString() + ":" + Screen.height.ToString();

			m_frames = 0;
			m_lastInterval = timeNow;
		}
	}

	void OnGUI()
	{
		GUI.depth = 0;
		GUI.Label(m_rect, m_text);
	}
}
