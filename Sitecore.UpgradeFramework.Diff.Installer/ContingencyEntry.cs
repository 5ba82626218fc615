 /*
  * Holds one reported installer condition (its severity, database, message and the collision
  * behavior chosen for it) and sorts such entries by any named property. ContingencyEntry reads
  * its texts and keys straight from the wrapped Message, while ContingencyEntryComparer fetches
  * the named property by reflection and compares numerically when that property is Int64,
  * otherwise as strings.
  */
 using System;
 using System.Collections.Generic;
 using Sitecore.UpgradeFramework.Diff.Installer.Messages;
 
 namespace Sitecore.UpgradeFramework.Diff.Installer
 {
   public class ContingencyEntryComparer : IComparer<ContingencyEntry>
   {
     private readonly string fieldName;
 
     public ContingencyEntryComparer(string fieldName)
     {
       this.fieldName = fieldName;
     }
 
     /// <summary>
     /// Both entries are read through the property named at construction; when sorting by Number, 9
     /// and 10 compare as 9 &lt; 10, whereas as strings "10" would sort before "9".
     /// </summary>
     public int Compare(ContingencyEntry x, ContingencyEntry y)
     {
       var xValue = x.GetType().GetProperty(fieldName).GetValue(x, null).ToString();
       var yValue = y.GetType().GetProperty(fieldName).GetValue(y, null).ToString();
 
       if (x.GetType().GetProperty(fieldName).PropertyType.UnderlyingSystemType == typeof(Int64))
       {
         try
         {
           var xNum = Int64.Parse(xValue);
           var yNum = Int64.Parse(yValue);
           return xNum.CompareTo(yNum);
         }
         catch
         {
           // failed to number but will compare as strings
         }
       }
 
       // Used for any property that is not Int64, such as Level (compared by enum name), and for
       // Int64 text that fails to parse; string.Compare here is culture-sensitive and
       // case-sensitive.
       return string.Compare(xValue, yValue);
     }
   }
 
   [Serializable]
   public class ContingencyEntry
   {
     private readonly Message message;
     private long number;
     private ContingencyLevel level;
     private readonly string databaseName;
     private CollisionBehavior behavior;
 
 
     public ContingencyEntry(ContingencyLevel level, string databaseName, Message message)
     {
       this.level = level;
       this.message = message;
       this.databaseName = databaseName;
       // Every entry starts Undefined; the processors assign Behavior after construction.
       behavior = CollisionBehavior.Undefined;
     }
 
     public long Number
     {
       get { return number; }
       // Number is only assigned from outside; the entry itself never sets it.
       set { number = value; }
     }
 
     /// <summary>
     /// Lowers severity by one step: Error becomes Warning and Warning becomes Info; any other
     /// level, including Info and Collision, is left unchanged.
     /// </summary>
     public void DecreaseContingencyLevel()
     {
       switch (Level)
       {
         case ContingencyLevel.Error:
           level = ContingencyLevel.Warning;
           break;
         case ContingencyLevel.Warning:
           level = ContingencyLevel.Info;
           break;
         default:
           break;
       }
     }
 
     public string ShortDescription
     {
       get { return message.ShortDescription; }
     }
 
     public ContingencyLevel Level
     {
       get { return level; }
     }
 
     public string Database
     {
       get { return databaseName; }
     }
 
     public string LongDescription
     {
       get { return message.Description; }
     }
 
     public string CommandKey
     {
       get { return message.UniqueMessageID; }
     }
 
     public string MessageGroup
     {
       get
       {
         return message.MessageGroupID;
       }
     }
     public string MessageGroupDescription
     {
       get
       {
         return message.MessageGroupDescription;
       }
     }
 
     public CollisionBehavior Behavior
     {
       get { return behavior; }
       set { behavior = value; }
     }
   }
 }
