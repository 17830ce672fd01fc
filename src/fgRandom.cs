/// <summary>
/// Seeded xorshift32 generator: the same seed always gives the same sequence, on the client and
/// when the server re-simulates a battle. A zero seed (which xorshift cannot leave) is replaced by
/// a fixed non-zero state.
/// </summary>
public class fgRandom
{
    private uint state;

    public fgRandom(uint seed)
    {
        state = seed != 0 ? seed : 0x9E3779B9u;
    }

    public uint NextUInt()
    {
        state ^= state << 13;
        state ^= state >> 17;
        state ^= state << 5;
        return state;
    }
}
