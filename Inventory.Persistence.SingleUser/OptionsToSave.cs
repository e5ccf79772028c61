using Inventory.Common;

namespace Inventory.Persistence.SingleUser
{
   // this class is used to serialize the program options simultaneously
   public sealed class OptionsToSave
   {
      /// <summary>
      /// Both option sets sit in one object, so they are written and read together.
      /// </summary>
      public PrimaryProgramOptions Primary { get; set; }
      public WpfInterfaceOptions Wpf { get; set; }
   }
}
