/*
 * Abstract base for every diff command. It holds the data item that produced the command and a
 * collision behavior that starts as Undefined. The add, delete and update generators are delegated
 * to that item. Subclasses supply the identity members (prefix, description, entity ID, entity
 * path, parent) and the XML form. In the shown subclasses, Serialize and Load are the entry
 * points, and they call the protected collision-behavior hooks first and SerializeCommand or
 * LoadCommand last.
 */
using System.Collections.Generic;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public abstract class BaseCommand : ICommand, ICommandOperations, ISerializable
	{
		#region Fields
		protected CollisionBehavior behavior;
		protected DataItem item;
		#endregion

		#region Constructors
		public BaseCommand()
			: this(null)
		{
		}

		public BaseCommand(DataItem item)
		{
			this.item = item;
			// Undefined is the state the shown collision serializers treat as "write nothing", so
			// a fresh command carries no collision element.
			this.behavior = CollisionBehavior.Undefined;
		}
		#endregion

		#region Virtual Methods
		/// <summary>
		/// Does nothing by default; a command whose content a filter can trim overrides this.
		/// </summary>
		public virtual void ApplyFilter(ICommandFilter filter)
		{
		}
		#endregion

		#region Abstract Methods
		public abstract string CommandPrefix
		{
			get;
		}
		
		public abstract string Description
		{
			get;
		}

		/// <summary>
		/// Defaults to false, so a command counts as non-empty unless a subclass decides otherwise.
		/// </summary>
		public virtual bool IsEmpty
		{
			get { return false; }
		}

		public abstract string EntityID
		{
			get;
		}

		public abstract string EntityPath
		{
			get;
		}

		public abstract string Parent
		{
			get;
		}

		/// <summary>
		/// Gets or sets the command collision behavior 
		/// </summary>
		public CollisionBehavior CollisionBehavior
		{
			get 
			{ 
				return behavior; 
			}
			set 
			{ 
				behavior = value; 
			}
		}

		/// <summary>
		/// Forwards to the wrapped item, so this needs a command built from a non-null item; the
		/// parameterless constructors leave it null.
		/// </summary>
		public virtual IList<ICommand> GenerateAddCommand()
		{
			return this.item.GenerateAddCommand();
		}

		public virtual IList<ICommand> GenerateDeleteCommand()
		{
			return this.item.GenerateDeleteCommand();
		}

		public virtual IList<ICommand> GenerateUpdateCommand(IDataItem dataItem)
		{
			return this.item.GenerateUpdateCommand(dataItem);
		}

		/// <summary>
		/// Compares against another command rather than a data item; the shown subclasses accept
		/// only their own kind and return an empty list for anything else.
		/// </summary>
		public abstract IList<ICommand> GenerateUpdateCommand(ICommand command);

		public abstract void Serialize(XmlWriter writer, SerializationContext context);

		public abstract void Load(XmlReader reader, SerializationContext context);

		protected abstract void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context);

		protected abstract void LoadCollisionBehavior(XmlReader reader, SerializationContext context);
		
		public abstract void SerializeCommand(XmlWriter writer, SerializationContext context);

		public abstract void LoadCommand(XmlReader reader, SerializationContext context);
		#endregion
	}
}
