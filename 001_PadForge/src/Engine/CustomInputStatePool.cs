namespace PadForge.Engine;

/// <summary>
/// A ring of <see cref="CustomInputState"/>s that a device hands out in turn, so polling allocates
/// nothing. A state handed out stays untouched while the next <c>Depth - 1</c> states are handed out;
/// the engine and the pages are done with a reading long before that.
/// </summary>
public sealed class CustomInputStatePool
{
    public const int DefaultDepth = 4;

    private readonly CustomInputState[] _states;
    private int _next = -1;

    public CustomInputStatePool(int depth = DefaultDepth)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(depth, 2);
        _states = new CustomInputState[depth];
        for (int i = 0; i < depth; i++)
            _states[i] = new CustomInputState();
    }

    public int Depth => _states.Length;

    /// <summary>The next state of the ring, cleared to rest.</summary>
    public CustomInputState Next()
    {
        uint i = (uint)Interlocked.Increment(ref _next) % (uint)_states.Length;
        CustomInputState state = _states[i];
        state.Clear();
        return state;
    }
}
