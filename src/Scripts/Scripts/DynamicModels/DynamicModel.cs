/*
 * Base for runtime models. StartMode names the scope a model starts in, Update and OnStart do
 * nothing by default, and every subclass must implement OnDestroy.
 */
namespace DynamicModels
{
    public abstract class DynamicModel
    {
        public enum StartMode
        {
            Global,
            Garage,
            Showroom,
            Race
        }
        
        public virtual void Update(float dt)
        {
        }
        
        public virtual void OnStart(StartMode startMode)
        {
        }
        
        public abstract void OnDestroy();
    }
}
