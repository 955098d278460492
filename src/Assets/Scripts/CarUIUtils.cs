/*
 * Loads a car sprite from Resources, picking the folder from the icon type's integer value and
 * appending the car id to it.
 */
using UnityEngine;

public static class CarUIUtils
{
	public static string[] paths = new string[5] { "UI/Cars/None/", "UI/Cars/Covers/", "UI/Cars/Preview/", "UI/Cars/Small/", "UI/Cars/Big/" };

	public static Sprite GetIcon(CarIconType type, int carId)
	{
		// For example, type 3 with car 12 gives "UI/Cars/Small/12".
		string path = paths[(int)type] + carId;
		return Resources.Load<Sprite>(path);
	}
}
