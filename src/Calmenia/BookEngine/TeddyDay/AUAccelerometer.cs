/*
 * Smooths the device's acceleration. Update averages the frame's acceleration events, weighted by
 * duration, into a raw value, then moves the smoothed value toward it by a fixed fraction. Init
 * must run first: it sets that fraction and seeds both values from the current reading.
 */
using UnityEngine;

namespace Calmenia.BookEngine.TeddyDay
{
public class AUAccelerometer 
{
    float _lowPassFilterFactor;
    float _accelerometerUpdateInterval = 1.0f / 60.0f;
    float _lowPassKernelWidthInSeconds = 1.0f;

    Vector3 _lowPassValue = new Vector3( 0.0f, 0.0f, 0.0f );
    Vector3 _rawValue = new Vector3( 0.0f, 0.0f, 0.0f );
    bool _is_apply_lowpass_filter = true;

    public float lowPassKernelWidth
    {
        get
        {
            return _lowPassKernelWidthInSeconds;
        }
        set
        {
            _lowPassKernelWidthInSeconds = value;
        }
    }

    public void Init( bool is_apply_lowpass_filter = true )
    {
        // Example: (1/60)/1 ≈ 0.0167, so each Update moves about 1.7% toward the raw value;
        // changing lowPassKernelWidth only counts after Init runs again.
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

    // should be called in the update function
    public void Update()
    {
        float timesum = 0.0f;
        Vector3 p = new Vector3( 0.0f, 0.0f, 0.0f );

        foreach( AccelerationEvent e in Input.accelerationEvents )
        {
            p += e.acceleration * e.deltaTime ;
            timesum += e.deltaTime;
        }

        // Without events this frame, raw stays zero and the smoothed value drifts toward zero.
        if (timesum > 0)
        {
            // Example: (0,1,0) for 0.01s plus (0,0,0) for 0.03s gives (0,0.25,0).
            p = (1 / timesum) * p;
        }

        _rawValue = p;
        if(_is_apply_lowpass_filter)
        {
            _lowPassValue = Vector3.Lerp(_lowPassValue, _rawValue, _lowPassFilterFactor);
        }
        else
        {
            _lowPassValue = _rawValue;
        }
    }
}
}
