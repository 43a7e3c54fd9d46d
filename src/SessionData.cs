using System.Collections.Generic;

/// <summary>
/// Values kept in memory for the whole run, across scene loads and level restarts.
/// </summary>
public class SessionData : Singleton<SessionData>
{
    public Dictionary<string, int> sessionData = new Dictionary<string, int>();

    public int GetInt(string key, int defaultValue)
    {
        int value;
        return sessionData.TryGetValue(key, out value) ? value : defaultValue;
    }

    public void SetInt(string key, int value)
    {
        sessionData[key] = value;
    }
}
