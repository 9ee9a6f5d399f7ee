using Zenject;
using Zenject.Commands;
using UnityEngine;
using Pellabex.Utils;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Net;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Pellabex.Commands
{
	/// <summary>
	/// Command handler to be used with NetworkCommand.
	/// </summary>
	public abstract class NetworkCommandHandlerBase
	{
		/// <summary>
		/// On completion, failure or timeout, the handler dequeues the head, which starts the next
		/// queued command.
		/// </summary>
		[Inject] private NetworkCommandQueue networkCommandQueue;

		/// <summary>
		/// The server message that counts as success. Ack messages must also name
		/// successClientCommand.
		/// </summary>
		protected abstract ServerCommand successServerCommand { get; }
		/// <summary>
		/// Identifies this request. Errors for other client commands are ignored, and timeouts and
		/// disconnects are reported with it.
		/// </summary>
		protected abstract ClientCommand successClientCommand { get; }

		protected bool lockCommand;
		
		protected virtual bool LockableCommand{
			get{ return true; }
		}
		
		private System.Action<object> onSuccess;
		private System.Action<ServerError> onFail;
		/// <summary>
		/// Guards the static NetworkManager events against double subscription, which would run
		/// each handler twice per message.
		/// </summary>
		private bool listenersAdded;
		private Coroutine timeoutCoroutine;

		protected void AddListeners(System.Action<object> onSuccess, System.Action<ServerError> onFail)
		{
			this.onSuccess = onSuccess;
			this.onFail = onFail;

			// Callbacks are replaced even when already subscribed.
			if(listenersAdded){
				return;
			}
			NetworkManager.OnGameClientMessage += OnGameClientMessage;
			NetworkManager.OnGameClientErrorMessage += OnGameClientError;
			NetworkManager.OnGameClientDisconnect += OnGameClientDisconnect;
			listenersAdded = true;
		}

		private void RemoveListeners()
		{
			if(!listenersAdded){
				return;
			}
			NetworkManager.OnGameClientMessage -= OnGameClientMessage;
			NetworkManager.OnGameClientErrorMessage -= OnGameClientError;
			NetworkManager.OnGameClientDisconnect -= OnGameClientDisconnect;
			listenersAdded = false;
		}

		protected virtual void OnComplete(ServerCommand command, object data)
		{
			if(onSuccess != null){
				onSuccess(data);
			}
		}

		protected virtual void OnError(ServerError error, ClientCommand command)
		{
			if(onFail != null) {
				onFail(error);
			}
		}

		protected void LockCommand(){
			lockCommand = true;
		}
		
		protected void UnlockCommand(){
			lockCommand = false;
		}
		
		private IEnumerator CheckTimeout(){
			// The timeout is read from config on every start. A realtime wait is not affected by
			// Time.timeScale.
			yield return new WaitForSecondsRealtime(ConfigManager.GetConfig<float>("network_timeout"));
			OnGameClientError(ServerError.Undefined, successClientCommand);
		}
		
		protected void AddTimeoutCheck(){
			// This class is not a MonoBehaviour, so the coroutine runs on the persistent
			// CoroutineManager.
			RemoveTimeoutCheck();
			timeoutCoroutine = PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(CheckTimeout());
		}
		
		private void RemoveTimeoutCheck(){
			// Null when no check is pending, so a second call is a no-op.
			if(timeoutCoroutine == null){
				return;
			}
			PersistentSingleton<CoroutineManager>.Instance.StopCoroutine(timeoutCoroutine);
			timeoutCoroutine = null;
		}

		private void OnGameClientError(ServerError error, ClientCommand command)
		{
			// The events are static and shared by every handler, so each one reacts only to its
			// own command.
			if(command != successClientCommand){
				return;
			}
			// Timeout and listeners are removed first so a late message or timeout cannot finish
			// this request twice. The callback runs while still locked, so re-executing this
			// handler from it is dropped. The queue is advanced last, and may start the next
			// command synchronously.
			RemoveTimeoutCheck();
			RemoveListeners();
			OnError(error, command);
			UnlockCommand();
			networkCommandQueue.RemoveQueuedCommand();
		}

		private void OnGameClientMessage(ServerCommand command, object data)
		{
			if(command != successServerCommand){
				return;
			}
			// Ack is shared by many requests. Only the one acknowledging this client command
			// counts, and its data is cast to AckMessage.
			if(command == ServerCommand.Ack && ((AckMessage)data).command != successClientCommand){
				return;
			}
			RemoveTimeoutCheck();
			RemoveListeners();
			OnComplete(command, data);
			UnlockCommand();
			networkCommandQueue.RemoveQueuedCommand();
		}

		private void OnGameClientDisconnect()
		{
			// A disconnect fails the pending request the same way as a server error.
			OnGameClientError(ServerError.Undefined, successClientCommand);
		}
	}

	/// <summary>
	/// Command handler to be used with NetworkCommand.
	/// </summary>
	public abstract class NetworkCommandHandler 
		: NetworkCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
				System.Action<ServerError>
			>
	{
		public void Execute(
			System.Action<object> p1,
			System.Action<ServerError> p2
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}

			// The timeout starts before the request is sent by Execute, so it also covers a
			// request that never gets an answer.
			AddTimeoutCheck();
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}
			Execute();
		}
		
		/// <summary>
		/// Should send the request for successClientCommand. Completion arrives through network
		/// events, not when this method returns.
		/// </summary>
		public abstract void Execute();
	}

	/// <summary>
	/// Command handler to be used with NetworkCommand.
	/// It has only one params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of param after the callback ones.</typeparam>
	public abstract class NetworkCommandHandler<TParam1>
		: NetworkCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
				System.Action<ServerError>,
				TParam1
			>
	{
		public void Execute(
			System.Action<object> p1,
			System.Action<ServerError> p2,
			TParam1 p3
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddTimeoutCheck();
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}
			
			Execute(p3);
		}
		
		public abstract void Execute(TParam1 p1);
	}

	/// <summary>
	/// Command handler to be used with NetworkCommand.
	/// It has only two params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	public abstract class NetworkCommandHandler<TParam1, TParam2>
		: NetworkCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
				System.Action<ServerError>,
				TParam1,
				TParam2
			>
	{
		public void Execute(
			System.Action<object> p1,
			System.Action<ServerError> p2,
			TParam1 p3,
			TParam2 p4
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddTimeoutCheck();
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}
			
			Execute(p3, p4);
		}
		
		public abstract void Execute(TParam1 p1, TParam2 p2);
	}

	/// <summary>
	/// Command handler to be used with NetworkCommand.
	/// It has only three params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	/// <typeparam name="TParam3">Type of third param after the callback ones.</typeparam>
	public abstract class NetworkCommandHandler<TParam1, TParam2, TParam3>
		: NetworkCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
				System.Action<ServerError>,
				TParam1,
				TParam2,
				TParam3
			>
	{
		public void Execute(
			System.Action<object> p1,
			System.Action<ServerError> p2,
			TParam1 p3,
			TParam2 p4,
			TParam3 p5
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddTimeoutCheck();
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}
			
			Execute(p3, p4, p5);
		}
		
		public abstract void Execute(TParam1 p1, TParam2 p2, TParam3 p3);
	}
}
