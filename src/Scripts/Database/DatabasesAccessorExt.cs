/*
 * Uses reflection to set each public field of the accessor whose name starts with "db" to the
 * first given ScriptableObject whose runtime type equals that field's declared type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB.Meta
{
	public static class DatabasesAccessorExt
	{
		public static void Initialize(this DatabasesAccessor accessor, ScriptableObject[] databases)
		{
			var databaseList = new List<ScriptableObject>(databases);
			var fields = accessor.GetType().GetFields();
			for (var i = 0; i < fields.Length; i++)
			{
				var field = fields[i];
				if (!field.IsPublic || !field.Name.StartsWith("db"))
				{
					continue;
				}
				// Only exact type matches count, so a subclass instance does not fill a field
				// typed as its base class.
				var db = databaseList.Find(o => o.GetType().Equals(field.FieldType));
				if (db != null)
				{
					field.SetValue(accessor, db);
				}
			}
		}
	}
}
