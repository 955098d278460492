/*
 * Holds a player's progress counters as plain public integers and defines comparisons over them.
 * The == and != operators compare all seven counters, while the ordering operators rank by
 * carsRaiting, then cars, xp, level and vipLevel, and ignore gold and money. IsLinearGrowFrom
 * separately checks that four of the counters did not decrease.
 */
using System;

[Serializable]
public class ProgressEssence
{
  public int level;  
  public int xp;

  public int gold;
  public int money;
  public int cars;
  public int carsRaiting;
  public int vipLevel;

  public ProgressEssence()
  {

  }

  public override string ToString()
  {
    return string.Format("Level:{0} XP:{1} Gold:{2} Money:{3} Cars:{4} CarsRaiting:{5} VIPLevel:{6}",
                         level, xp, gold, money, cars, carsRaiting, vipLevel);
  }

  public static bool operator !=(ProgressEssence first, ProgressEssence second)
  {
    return !(first == second);
  }

  /// <summary>
  /// Same reference (including both null) is equal, and exactly one null is unequal; otherwise
  /// every counter, gold and money included, must match.
  /// </summary>
  public static bool operator ==(ProgressEssence first, ProgressEssence second)
  {
    // If both are null, or both are same instance, return true.
    if (System.Object.ReferenceEquals(first, second))
    {
      return true;
    }

    // If one is null, but not both, return false.
    if (((object)first == null) || ((object)second == null))
    {
      return false;
    }

    return (first.level == second.level) &&
           (first.xp == second.xp) &&           
           (first.money == second.money) &&
           (first.gold == second.gold) &&
           (first.cars == second.cars) &&
           (first.carsRaiting == second.carsRaiting) &&
           (first.vipLevel == second.vipLevel);
  }

  /// <summary>
  /// Compares references only, so two separate instances with identical counters return false here
  /// even when == returns true.
  /// </summary>
  public override bool Equals(object obj)
  {
    // If parameter is null return false.
    if (obj == null)
    {
      return false;
    }    

    return System.Object.ReferenceEquals(this, obj);
  }

  public override int GetHashCode()
  {
    return base.GetHashCode();
  }

  /// <summary>
  /// True when first is neither ranked above second by &gt; nor equal to it by ==.
  /// </summary>
  public static bool operator <(ProgressEssence first, ProgressEssence second)
  {
    return !(first > second) && !(first == second);
  }

  /// <summary>
  /// The first differing counter decides, in the order carsRaiting, cars, xp, level, vipLevel; e.g.
  /// carsRaiting 5 against 4 gives true even if cars is 1 against 9. Both operands must be
  /// non-null, since their fields are read directly.
  /// </summary>
  public static bool operator >(ProgressEssence first, ProgressEssence second)
  {
    if (first.carsRaiting != second.carsRaiting)
      return first.carsRaiting > second.carsRaiting;
    if (first.cars != second.cars)
      return first.cars > second.cars;
    if (first.xp != second.xp)
      return first.xp > second.xp;
    if (first.level != second.level)
      return first.level > second.level;
    if (first.vipLevel != second.vipLevel)
      return first.vipLevel > second.vipLevel;

    // All ranked counters tie; gold and money play no part in the ranking.
    return false;
  }

  /// <summary>
  /// True only if xp, level, cars and carsRaiting each stayed equal or rose relative to other; e.g.
  /// xp 120 from 100 with cars 2 from 3 returns false. gold, money and vipLevel are not checked.
  /// </summary>
  public bool IsLinearGrowFrom(ProgressEssence other)
  {
    if (this.xp < other.xp)
      return false;
    if (this.level < other.level)
      return false;
    if (this.cars < other.cars)
      return false;
    if (this.carsRaiting < other.carsRaiting)
      return false;
    
    return true;
  }

  public static bool operator <=(ProgressEssence first, ProgressEssence second)
  {
    return ((first < second) || (first == second));
  }

  public static bool operator >=(ProgressEssence first, ProgressEssence second)
  {
    return ((first > second) || (first == second));
  }
}
