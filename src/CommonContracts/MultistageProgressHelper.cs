/*
 * Maps progress within consecutive steps onto one overall value sent to a callback. Callers set
 * CurrentStep, then report that step's fraction through OnStepProgress.
 */
using System;

namespace CommonContracts;

internal class MultistageProgressHelper
{
    private readonly Action<float> _rawProgress;
    private int _currentStep;
    private float[] _norms;
    private float[] _offsets;

    public int CurrentStep
    {
        get => _currentStep;
        // Any index at or past the step count is held to the last step, so with three steps,
        // setting 5 gives 2.
        set => _currentStep = value >= _norms.Length ? _norms.Length - 1 : value;
    }

    public MultistageProgressHelper(Action<float> rawProgress, params float[] stepBoundaries)
    {
        _rawProgress = rawProgress;

        var previousBoundary = 0f;

        _norms = new float[stepBoundaries.Length];
        _offsets = new float[stepBoundaries.Length];
        for (var i = 0; i < stepBoundaries.Length; i++)
        {
            _offsets[i] = previousBoundary;
            // Boundaries are cumulative end points. For example, 0.2, 0.5 and 1.0 give offsets 0,
            // 0.2 and 0.5 and widths 0.2, 0.3 and 0.5, so step 1 at fraction 0.5 reports 0.2 + 0.3
            // × 0.5 = 0.35.
            _norms[i] = stepBoundaries[i] - previousBoundary;

            previousBoundary = stepBoundaries[i];
        }
    }

    public void OnStepProgress(float val)
    {
        // A null callback turns every report into a no-op.
        if (_rawProgress == null)
        {
            return;
        }

        _rawProgress(_offsets[CurrentStep] + (_norms[CurrentStep] * val));
    }
}
