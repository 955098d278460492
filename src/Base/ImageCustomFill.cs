/*
 * Subclasses the UI Image component as ImageCustomFill without adding any members.
 */
using UnityEngine.UI;

public class ImageCustomFill : Image
{
}
