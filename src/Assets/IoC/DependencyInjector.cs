using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DI
{

    /// <summary>
    /// Статический контейнер зависимостей: находит объекты сцены по типу (CreateInstance) и запоминает их.
    /// </summary>
    public static class DependencyInjector
    {
        /// <summary>
        /// Cache of resolved objects keyed by requested type. A slot holding m_placeholder marks
        /// that type as being resolved right now.
        /// </summary>
        private static Dictionary<Type, MonoBehaviour> m_instancesMap = new Dictionary<Type, MonoBehaviour>();                
        private static MonoBehaviour m_placeholder;

        /// <summary>
        /// Runs once, on first use of the class. A PlaceholderComponent must already be in the
        /// scene then, since the marker is never looked up again.
        /// </summary>
        static DependencyInjector()
        {
            m_placeholder = UnityEngine.Object.FindObjectOfType<PlaceholderComponent>();
            if (m_placeholder == null)
                Trace.LogError("No dummy holder component found. Check KEEP ALIVE object on a Start scene.");
        }

        /// <summary>
        /// Внедрить зависимости в объект. Работает только с MonoBehaviour.
        /// Зависимости объекта помечаются атрибутом [Dependency].
        /// </summary>
        public static void InjectObjectsInto(MonoBehaviour target)
        {
            var dependencyFields = new List<FieldInfo>();
            var targetType = target.GetType();

            // Collects [Dependency] fields from the type itself and from every base class.
            GetDependencyFields(targetType, dependencyFields);

            for (int i = 0; i < dependencyFields.Count; i++)
            {
                var field = dependencyFields[i];
                // A field can receive null when no object of its type is in the scene.
                field.SetValue(target, Resolve(field.FieldType));
            }
        }

        /// <summary>
        /// Вызывает InjectObjectsInto(target)
        /// </summary>
        public static void MakeDependenciesInjected(this MonoBehaviour mb)
        {
            InjectObjectsInto(mb);
        }

        /// <summary>
        /// Возвращает объект указанного типа, при необходимости ищет его на сцене
        /// </summary>
        public static T Resolve<T>() where T : MonoBehaviour
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>
        /// Удаляет все зависимости, помеченные ITransientDependency.
        /// </summary>
        public static void ForgetTransientEntities()
        {
            var removableEntities = new List<Type>(10);
            foreach (KeyValuePair<Type, MonoBehaviour> pair in m_instancesMap)
            {
                var entityType = pair.Key;
                // Matches the interface itself and every type implementing it. Dropped types are
                // searched in the scene again on their next Resolve.
                if (typeof(ITransientDependency).IsAssignableFrom(entityType))
                {
                    removableEntities.Add(entityType);
                }
            }

            // Removal happens after the foreach, because changing a Dictionary while enumerating
            // it throws InvalidOperationException.
            for (int i = 0; i < removableEntities.Count; i++)
            {
                m_instancesMap.Remove(removableEntities[i]);
            }
        }

        // Рекурсивная функция поиска зависимостей в текущем классе и всех родительских
        private static void GetDependencyFields(Type type, List<FieldInfo> resultList)
        {
            // терминальный ход: если наследование с типа не происходит (корень иерархии)
            if (type == null) { return; }

            // DeclaredOnly keeps inherited fields out of this level, so each field is listed once.
            // Private base fields come from the BaseType recursion.
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            var fields = type.GetFields(bindingFlags);

            for (int i = 0; i < fields.Length; ++i)
            {
                var fieldInfo = fields[i];
                if (HasDependencyAttribute(fieldInfo))
                {
                    resultList.Add(fieldInfo);
                }
            }

            GetDependencyFields(type.BaseType, resultList);
        }

        // Помечен ли член атрибутом [Dependency]
        private static bool HasDependencyAttribute(MemberInfo member)
        {
            return Attribute.IsDefined(member, typeof(DependencyAttribute));
        }

        // Ленивый Resolve с проверкой циклических зависимостей
        private static MonoBehaviour Resolve(Type type)
        {
            MonoBehaviour instance;
            // A cached object that was destroyed compares equal to null, so it is searched for
            // again like a missing entry.
            if (m_instancesMap.TryGetValue(type, out instance) == false || instance == null)
            {
                // The type is marked in progress before the lookup. A nested Resolve of the same
                // type then hits the cycle check below instead of recursing.
                m_instancesMap[type] = m_placeholder;
                m_instancesMap[type] = CreateInstance(type);
                return m_instancesMap[type];
            }

            if (m_placeholder == instance)
            {
                throw new Exception("Cyclic dependency detected in " + type);
            }

            return instance;
        }

        // Этот метод будет вызываться каждый раз, когда понадобится какой-то instance (в случае его отсутствия) для внедрения зависимости
        private static MonoBehaviour CreateInstance(Type type)
        {
            // Returns null if no active object of this type is loaded. The null is cached and
            // retried on the next Resolve.
            var instance = (MonoBehaviour)GameObject.FindObjectOfType(type);
            return instance;
        }
    }
}
