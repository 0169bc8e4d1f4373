/*
 * Smooths device acceleration for per-frame reads. Init seeds both readings from the current
 * Input.acceleration and fixes the filter factor. Each Update then averages that frame's
 * acceleration events and, when filtering is on, eases the smoothed value toward the average;
 * GetData and GetRawData return the latest results.
 */
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
public class AUAccelerometer {

	private float _lowPassFilterFactor;
	private float _accelerometerUpdateInterval = 1.0f / 60.0f;
	private float _lowPassKernelWidthInSeconds = 1.0f;
	private Vector3 _lowPassValue = new Vector3(0f, 0f, 0f);
	private Vector3 _rawValue = new Vector3(0f, 0f, 0f);
	private bool _is_apply_lowpass_filter = true;

	public AUAccelerometer() {
	}

	public float lowPassKernelWidth {
		get { return _lowPassKernelWidthInSeconds; }
		set { _lowPassKernelWidthInSeconds = value; }
	}

	public void Init(bool is_apply_lowpass_filter = true) {
		// The factor is fixed here, so lowPassKernelWidth must be set before Init. The defaults
		// give (1/60)/1 ≈ 0.0167, so each Update moves about 1.7% of the way toward the raw value;
		// a width of 0.5 gives 1/30.
		_lowPassFilterFactor = _accelerometerUpdateInterval / _lowPassKernelWidthInSeconds;
		_lowPassValue = Input.acceleration;
		_rawValue = _lowPassValue;
		_is_apply_lowpass_filter = is_apply_lowpass_filter;
	}

	public Vector3 GetData()
	{
		return _lowPassValue;
	}

	public Vector3 GetRawData()
	{
		return _rawValue;
	}

	public void Update()
	{
		float performedIntervalSum = 0.0f;

		Vector3 weightedAverVector = new Vector3(0f, 0f, 0f);
		
		// Each event is weighted by its deltaTime: (1, 0.01 s) and (3, 0.03 s) give 0.1/0.04 =
		// 2.5. A frame with no events leaves the raw value at zero.
		foreach (AccelerationEvent evt in Input.accelerationEvents) {
			weightedAverVector += evt.acceleration * evt.deltaTime;
			performedIntervalSum += evt.deltaTime;
		}
		
		if (performedIntervalSum > 0.0f) {
			weightedAverVector = (1.0f / performedIntervalSum) * weightedAverVector;
		}
		
		_rawValue = weightedAverVector;

		if(_is_apply_lowpass_filter) _lowPassValue = Vector3.Lerp(_lowPassValue, _rawValue, _lowPassFilterFactor);
		else _lowPassValue = _rawValue;
	}
}
}
