namespace PadForge.Common.Input.Falcon;

/// <summary>The measured reach per axis — which legs count as fitted data versus defaults.</summary>
internal readonly record struct FalconCalibration(FalconReach Reach, bool MeasuredX, bool MeasuredY, bool MeasuredZ);
