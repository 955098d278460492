using System;

namespace DI
{

    // Класс атрибута зависимостей для объекта (используется, если сам объект собираем через DI)
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DependencyAttribute : Attribute
    { }

}
