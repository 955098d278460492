namespace DI
{

    // Маркер зависимостей сцены гонки: DependencyInjector.ForgetTransientEntities() забывает их при смене сцены
    public interface ITransientDependency
    { }

}
