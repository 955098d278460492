/*
 * A cop behaviour state's contract: enter, exit, update, target input with presence check, attack
 * flag.
 */
namespace CopBehaviour
{
    public interface IState
    {
        void Enter();
        void Exit();
        void Update();
        bool HasTargetInput();
        CarXAIApi.CarTargetInput GetTargetInput();
        bool InAttack();
    }
}
