/// <summary>
/// A service that GameInitializer starts once, in order, after registering it.
/// </summary>
public interface IService
{
    void Initialize();
}
