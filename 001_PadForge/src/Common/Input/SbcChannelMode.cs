namespace PadForge.Common.Input;

/// <summary>SBC channel mode, as the 2-bit field of the frame header gives it.</summary>
internal enum SbcChannelMode
{
    Mono = 0,
    DualChannel = 1,
    Stereo = 2,
    JointStereo = 3,
}
