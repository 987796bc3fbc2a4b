/// <summary>
/// Two parameterless ad requests, rewind a turn and advance life production, returning nothing.
/// </summary>
public interface IAdsManager
{
    void RequestRewindTurn();
    void RequestAdvanceLifeProduction();
}
