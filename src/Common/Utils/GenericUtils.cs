/*
 * Resolves a type from a name string through reflection, caching each found type in a static
 * dictionary so repeat lookups skip the search. GetTypeAtAnyPrice checks the cache and falls back
 * to FindType. FindType first tries Type.GetType, then asks each loaded assembly for the name as a
 * full name, and finally scans every type for a matching short name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class GenericUtils
{
    private static readonly Dictionary<string, Type> s_typesCache = new Dictionary<string, Type>();

    public static Type GetTypeAtAnyPrice(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            return null;
        }
        Type type;
        if (s_typesCache.TryGetValue(typeName, out type))
        {
            return type;
        }
        type = FindType(typeName);
        if (type != null)
        {
            // Misses are not cached, so a type in an assembly loaded later can still be found on a
            // later call.
            s_typesCache[typeName] = type;
        }
        return type;
    }

    private static Type FindType(string typeName)
    {
        Type type = Type.GetType(typeName);
        if (type != null)
        {
            return type;
        }
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        for (int i = 0; i < assemblies.Length; i++)
        {
            type = assemblies[i].GetType(typeName);
            if (type != null)
            {
                return type;
            }
        }
        for (int i = 0; i < assemblies.Length; i++)
        {
            Type[] types;
            try
            {
                types = assemblies[i].GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // A partly loadable assembly still yields its loadable types; unloadable entries
                // are null, hence the null check below.
                types = e.Types;
            }
            for (int j = 0; j < types.Length; j++)
            {
                if (types[j] != null && types[j].Name == typeName)
                {
                    return types[j];
                }
            }
        }
        return null;
    }
}
