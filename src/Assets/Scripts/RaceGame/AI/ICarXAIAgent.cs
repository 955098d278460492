/// <summary>
/// Contract for a car driven through the AI API: its type, input, optional target input, and
/// receiving computed output.
/// </summary>
public interface ICarXAIAgent
{
    CarXAIApi.CarType aiType { get; }
    bool hasTargetInput { get; }
    CarXAIApi.CarInput GetInput();
    CarXAIApi.CarTargetInput GetTargetInput();
    void ApplyOutput(CarXAIApi.CarOutput output);
}
