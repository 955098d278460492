/// <summary>
/// Optional outside source of target input for AI-controlled cars.
/// </summary>
public interface IExternalTargetInputProvider
{
    bool HasTargetInput();
    CarXAIApi.CarTargetInput GetTargetInput();
}
