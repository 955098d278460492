/*
 * Tags a map position with the country point type it stands for.
 */
using DB.Enums;
using UnityEngine;

public class UIMapCountryPoint : MonoBehaviour
{
    public CountryPointType pointType;
}
