 /*
  * Maps each diff command type and upgrade action to the object that carries it out: installer
  * sinks for file, folder and item commands, and item processors for field, version and property
  * commands. Both tables are filled once in the static constructor, keyed by the command's
  * CommandPrefix joined to the action name, with an Upgrade and a Preview implementation
  * registered for every command. Lookups return the single shared instance stored for a key, or
  * null when the key is unknown, and installer sinks are initialized with the caller's context on
  * each lookup.
  */
 using System.Collections.Generic;
 using Sitecore.Install.Framework;
 using Sitecore.UpgradeFramework.Diff.Commands;
 using Sitecore.UpgradeFramework.Diff.Installer.Utils;
 using Sitecore.UpgradeFramework.Diff.Interfaces;
 
 namespace Sitecore.UpgradeFramework.Diff.Installer.Items
 {
   public static class SinkItemFactory
   {
     /// <summary>
     /// One instance per key for the whole process, so every caller asking for the same prefix and
     /// action receives the same sink object.
     /// </summary>
     static readonly Dictionary<string, ISink<PackageEntry>> installers = new Dictionary<string, ISink<PackageEntry>>();
     /// <summary>
     /// Processors are likewise shared and are returned without any initialization.
     /// </summary>
     static readonly Dictionary<string, IItemProcessor> processors = new Dictionary<string, IItemProcessor>();
 
     static SinkItemFactory()
     {
       // Commands are created only to read their CommandPrefix. Dictionary.Add throws on a
       // repeated key, so two command types with the same prefix would make the type initializer
       // fail and the factory unusable.
       installers.Add(GetPrefix(new ChangeFileCommand().CommandPrefix, UpgradeAction.Upgrade), new ChangeFileCommandInstaller());
       installers.Add(GetPrefix(new DeleteFileCommand().CommandPrefix, UpgradeAction.Upgrade), new DeleteFileCommandInstaller());
       installers.Add(GetPrefix(new DeleteFolderCommand().CommandPrefix, UpgradeAction.Upgrade), new DeleteFolderCommandInstaller());
       installers.Add(GetPrefix(new AddFolderCommand().CommandPrefix, UpgradeAction.Upgrade), new AddFolderCommandInstaller());
       installers.Add(GetPrefix(new AddFileCommand().CommandPrefix, UpgradeAction.Upgrade), new AddFileCommandInstaller());
       installers.Add(GetPrefix(new AddItemCommand().CommandPrefix, UpgradeAction.Upgrade), new AddItemCommandInstaller());
       installers.Add(GetPrefix(new DeleteItemCommand().CommandPrefix, UpgradeAction.Upgrade), new DeleteItemCommandInstaller());
       installers.Add(GetPrefix(new ChangeItemCommand().CommandPrefix, UpgradeAction.Upgrade), new ChangeItemCommandInstaller());
 
       // Preview variants register under the same prefixes with the Preview action, which gives
       // them keys distinct from the Upgrade ones.
       installers.Add(GetPrefix(new ChangeFileCommand().CommandPrefix, UpgradeAction.Preview), new PreviewChangeFileCommandInstaller());
       installers.Add(GetPrefix(new DeleteFileCommand().CommandPrefix, UpgradeAction.Preview), new PreviewDeleteFileCommandInstaller());
       installers.Add(GetPrefix(new DeleteFolderCommand().CommandPrefix, UpgradeAction.Preview), new PreviewDeleteFolderCommandInstaller());
       installers.Add(GetPrefix(new AddFolderCommand().CommandPrefix, UpgradeAction.Preview), new PreviewAddFolderCommandInstaller());
       installers.Add(GetPrefix(new AddFileCommand().CommandPrefix, UpgradeAction.Preview), new PreviewAddFileCommandInstaller());
       installers.Add(GetPrefix(new AddItemCommand().CommandPrefix, UpgradeAction.Preview), new PreviewAddItemCommandInstaller());
       installers.Add(GetPrefix(new DeleteItemCommand().CommandPrefix, UpgradeAction.Preview), new PreviewDeleteItemCommandInstaller());
       installers.Add(GetPrefix(new ChangeItemCommand().CommandPrefix, UpgradeAction.Preview), new PreviewChangeItemCommandInstaller());
 
 
 
       // Field, version and property commands act within an item and go to IItemProcessor
       // implementations rather than to sinks.
       processors.Add(GetPrefix(new ChangeFieldCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemFieldChangedProcessor());
       processors.Add(GetPrefix(new DeleteFieldCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemFieldDeletedProcessor());
       processors.Add(GetPrefix(new AddFieldCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemFieldAddedProcessor());
       processors.Add(GetPrefix(new DeleteVersionCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemVersionDeletedProcessor());
       processors.Add(GetPrefix(new AddVersionCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemVersionAddedProcessor());
       processors.Add(GetPrefix(new ChangeVersionCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemVersionChangedProcessor());
       processors.Add(GetPrefix(new ChangePropertyCommand().CommandPrefix, UpgradeAction.Upgrade), new ItemPropertyChangedProcessor());
       
      
       // Each Upgrade processor above has a Preview counterpart here.
       processors.Add(GetPrefix(new ChangeFieldCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemFieldChangedProcessor());
       processors.Add(GetPrefix(new DeleteFieldCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemFieldDeletedProcessor());
       processors.Add(GetPrefix(new AddFieldCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemFieldAddedProcessor());
       processors.Add(GetPrefix(new DeleteVersionCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemVersionDeletedProcessor());
       processors.Add(GetPrefix(new AddVersionCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemVersionAddedProcessor());
       processors.Add(GetPrefix(new ChangeVersionCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemVersionChangedProcessor());
       processors.Add(GetPrefix(new ChangePropertyCommand().CommandPrefix, UpgradeAction.Preview), new PreviewItemPropertyChangedProcessor());
     }
 
     public static ISink<PackageEntry> GetInstallerSink(string prefix, UpgradeAction action, IProcessingContext context)
     {
       // An unknown prefix or action yields null rather than an exception, so callers must check
       // the result.
       if (installers.ContainsKey(GetPrefix(prefix, action)))
       {
         var sink = installers[GetPrefix(prefix, action)];
         // Initialize is called on the shared instance at every lookup, not only the first.
         sink.Initialize(context);
         return sink;
       }
 
       return null;
     }
 
     public static IItemProcessor GetCommandProcessor(string prefix, UpgradeAction action)
     {
       if (processors.ContainsKey(GetPrefix(prefix, action)))
       {
         return processors[GetPrefix(prefix, action)];
       }
 
       return null;
     }
 
     private static string GetPrefix(string prefix, UpgradeAction action)
     {
       // The action enum is written by name, so prefix X with Upgrade gives "X_Upgrade";
       // registration and lookup both build keys here, which keeps them matching.
       return prefix + "_" + action;
     }
   }
 }
