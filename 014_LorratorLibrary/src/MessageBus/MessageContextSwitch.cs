/*
 * Keeps message packages keyed by Guid, starts each one with a reference back to this switch,
 * stops them in StopPriority order and delivers routed messages through the BusRouter. Both
 * constructors point the router's Package back at this instance, so from construction on the
 * router and the switch reference each other. RouteMessage lets the runtime pick the router's
 * Visit overload from the actual types of the router and the message destination.
 */
namespace Lorrator.Library.MessageBus
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Lorrator.Library.Interfaces.Bus;
	using Lorrator.Library.DataEntities.Messages.Bus;
	using ALRITRA.Library.Helpers;

	public class MessageContextSwitch : IMessageContextSwitch
	{
		private BusRouter router;
		private readonly Dictionary<Guid, IMessagePackage> messageBusSolderDictionary = new Dictionary<Guid, IMessagePackage>();
		private readonly Dictionary<Guid, List<Type>> subscriptionDictionary = new Dictionary<Guid, List<Type>>();
		private readonly string name;

		public bool TraceInformation { get; set; }

		public MessageContextSwitch(BusRouter busRouter)
		{
			router = busRouter;
			busRouter.Package = this;
		}

		public MessageContextSwitch(BusRouter busRouter, string name)
		{
			router = busRouter;
			busRouter.Package = this;
			this.name = name;
		}

		public void Add(Guid identifier, IMessagePackage messageBusSolder)
		{
			// Dictionary.Add throws ArgumentException for a Guid that is already registered, in
			// both Add overloads.
			messageBusSolderDictionary.Add(identifier, messageBusSolder);
		}

		public void Add(Guid identifier, IMessagePackage messageBusSolder, List<Type> subscriptions)
		{
			messageBusSolderDictionary.Add(identifier, messageBusSolder);
			if (subscriptions != null)
			{
				// Subscriptions are recorded under the same Guid only for a non-empty list; a null
				// or empty list adds the package alone.
				if (subscriptions.Count > 0)
				{
					List<Type> clonedSubscriptions = (List<Type>) CloneHelper.DeepCopy(subscriptions);
					subscriptionDictionary.Add(identifier, clonedSubscriptions);
				}
			}
		}

		public virtual void Start()
		{
			foreach (IMessagePackage messagePackage in messageBusSolderDictionary.Values)
			{
				if (messagePackage != null)
				{
					messagePackage.Start(this);
				}
			}
		}

		public virtual void Stop()
		{
			List<IMessagePackage> stopOrdering = messageBusSolderDictionary.Values.ToList();
			// Ascending sort, so the package with the lowest StopPriority stops first; a failure
			// in one package is traced and the rest still stop.
			stopOrdering.Sort((x, y) => x.StopPriority.CompareTo(y.StopPriority));

			foreach (IMessagePackage messagePackage in stopOrdering)
			{
				if (messagePackage != null)
				{
					try
					{
						messagePackage.Stop();
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(string.Format("Problem stopping {0}. {1}", messagePackage, e.Message));
					}
				}
			}
		}

		public void RouteMessage(GenericMessage message)
		{
			if (TraceInformation)
			{
				string payload = message.Payload == null ? "(Empty payload)" : message.Payload.ToString();
				string sourceName = name == null ? "(No name)" : name;
				Type destType = message.Destination.GetType();

				System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1,-15} : {2,-15} : {3}",
					DateTime.UtcNow, sourceName, destType.Name, payload));
			}
			((dynamic)router).Visit((dynamic)message.Destination, message);
		}

		public IMessagePackage BusSolder(Guid identifier)
		{
			IMessagePackage result;
			// A missing identifier leaves result at null.
			messageBusSolderDictionary.TryGetValue(identifier, out result);
			return result;
		}

		public List<KeyValuePair<Guid, IMessagePackage>> MessageBusSolders()
		{
			return messageBusSolderDictionary.ToList();
		}

		public virtual IMessagePackage GetDriver(Guid equipmentIdentifier)
		{
			return null;
		}
	}
}
