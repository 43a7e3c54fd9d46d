/// <summary>
/// One instance of T for the whole run; it is not part of any scene, so it outlives scene loads.
/// </summary>
public class Singleton<T> where T : new()
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = new T();
            return instance;
        }
    }
}
