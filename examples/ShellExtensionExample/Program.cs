using System;
using CARMAContextMenuHandler;
using Scripting;

namespace ShellExtensionExample
{
    /// <summary>
    /// Does the shell extension's part: creates ContextMenuHandler and ProfileMetadata as the host
    /// does, has them fill a Scripting.Dictionary with the menu and with the files of one command,
    /// and prints what they hold. The command id is the first argument, else the default sign
    /// command.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            IContextMenuHandler menuHandler = new ContextMenuHandler();
            object menu = new DictionaryClass();
            menuHandler.GetMenuStructure(ref menu);
            Print((Dictionary)menu, "");

            int commandId = args.Length > 0 ? int.Parse(args[0]) : (int)menuHandler.GetDefaultSignCommand();
            IProfileMetadata metadata = new ProfileMetadata();
            object parameters = new DictionaryClass();
            metadata.GetParametersOptions(commandId, ref parameters);
            Console.WriteLine("Files of command " + commandId + ":");
            Print((Dictionary)parameters, "");
        }

        static void Print(Dictionary dict, string indent)
        {
            foreach (object key in dict.Keys())
            {
                object item = dict[key];
                if (item is Dictionary)
                {
                    Console.WriteLine(indent + key + ":");
                    Print((Dictionary)item, indent + "    ");
                }
                else
                {
                    Console.WriteLine(indent + key + " = " + (item is Enum ? Convert.ToInt32(item) : item));
                }
            }
        }
    }
}
