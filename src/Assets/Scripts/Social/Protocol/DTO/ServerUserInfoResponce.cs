/*
 * Serializable user-info reply with id, name, login count, ban flag, state and a nested
 * registration timestamp split into date and time objects. GetRegisteredDateTime assembles that
 * timestamp into a DateTime.
 */
using System;

namespace SocialProtocol.DTO
{
  [Serializable]
  public class ServerUserInfoResponce
  {
    [Serializable]
    public class ZDate
    {
      public int year;
      public int month;
      public int day;
    }
    
    [Serializable]
    public class ZTime
    {
      public int hour;
      public int minute;
      public int second;
    }

    [Serializable]
    public class ZDateTime
    {
      public ZDate date;
      public ZTime time;
    }

    [Serializable]
    public class RegisteredAt
    {
      public ZDateTime dateTime;
    }
    
    public string id;
    public string name;
    public RegisteredAt registeredAt;
    public int loginCount;
    public bool banned;
    public string userState;

    public DateTime GetRegisteredDateTime()
    {
      // Returns default(DateTime) when registeredAt, its dateTime, its date or its time is null.
      // Otherwise the parts must form a valid date, because the DateTime constructor throws
      // ArgumentOutOfRangeException for values such as month 0.
      if(registeredAt != null && registeredAt.dateTime != null)
      {
        var zDate = registeredAt.dateTime.date;
        var zTime = registeredAt.dateTime.time;
        
        if(zDate != null && zTime != null)
        {
          return new DateTime(zDate.year, zDate.month, zDate.day, zTime.hour, zTime.minute, zTime.second);
        }
      }

      return default(DateTime);
    }
  }
}
