/*
 * Base for weak event managers of events that have no source object. Listeners are added and
 * removed with a null source. The single manager per derived type subscribes once through
 * AttachEventHandler and delivers each raised event with a null sender.
 */
using System;
using System.Windows;

namespace VelviNex.UI
{
	public abstract class StaticEventManager : WeakEventManager
	{
		#region Fields

		private bool _isListening;

		#endregion

		#region Methods

		protected abstract void AttachEventHandler(EventHandler eventHandler);

		#endregion

		#region WeakEventManager Overrides

		protected override void StartListening(object source)
		{
			// The flag keeps the handler from being attached twice; StopListening never clears it,
			// so the subscription lasts for the manager's lifetime.
			if (_isListening)
			{
				return;
			}
			AttachEventHandler(OnEvent);
			_isListening = true;
		}

		protected override void StopListening(object source)
		{
		}

		protected void OnEvent(object sender, EventArgs e)
		{
			DeliverEvent(null, e);
		}

		#endregion

		#region Service Methods

		internal static TEventManager GetCurrentManager<TEventManager>()
			where TEventManager : StaticEventManager, new()
		{
			if (GetCurrentManager(typeof(TEventManager)) is not TEventManager eventManager)
			{
				// The first request for a type creates and registers its manager, so later
				// requests get the same instance.
				eventManager = new TEventManager();
				SetCurrentManager(typeof(TEventManager), eventManager);
			}
			return eventManager;
		}

		protected static void AddListener<TEventManager>(IWeakEventListener listener)
			where TEventManager : StaticEventManager, new()
		{
			GetCurrentManager<TEventManager>().ProtectedAddListener(null!, listener);
		}

		protected static void RemoveListener<TEventManager>(IWeakEventListener listener)
			where TEventManager : StaticEventManager, new()
		{
			GetCurrentManager<TEventManager>().ProtectedRemoveListener(null!, listener);
		}

		#endregion
	}
}
