/*
 * Defines a base for a command client whose members a subclass overrides: lifecycle (Init,
 * Release), three connection-status events, login, and requests to create, restore, act on, change
 * the status of and query trade commands and their orders. In this base every request and
 * lifecycle method ignores its arguments, invokes no callback and returns -1, except ReqLogin,
 * which returns 0. The events only store subscribers here. User is a plain field-backed property.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Prironor.DataModel.Common;
using Prironor.DataModel.TradeCmd;
using Prironor.DataModel.Rsponse;

namespace Prironor.Api.CmdApi.Api
{
	public abstract class ClientCmdApi
	{
		private UserBase user;

		/// <summary>
		/// Reads and writes are not synchronized and null is accepted; nothing else in this class
		/// uses the value.
		/// </summary>
		public UserBase User
		{
			// NoInlining only stops the JIT from inlining the accessor; it does not change what is
			// returned.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.user;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.user = value;
			}
		}

		/// <summary>
		/// Private, so only this class can read or invoke these lists; this class never raises
		/// them, and a derived class that overrides the events keeps its own storage.
		/// </summary>
		private Action<ConnectStatus> connected;

		private Action<ConnectStatus> disconnected;

		private Action<ConnectStatus> heartCalled;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int Init()
		{
			// -1 is the base default, so a subclass that does not override Init reports this value
			// to its caller.
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int Release()
		{
			return -1;
		}

		public virtual event Action<ConnectStatus> OnConnected
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// The list is updated without a lock. The current list is read, a combined
				// delegate is built, and it is swapped in only if the field still holds what was
				// read. If another thread changed the field in between, CompareExchange returns
				// the newer list and the loop retries with it. Adding null leaves the list
				// unchanged.
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.connected;
				do
				{
					current = observed;
					Action<ConnectStatus> combined = (Action<ConnectStatus>)Delegate.Combine(current, value);
					observed = Interlocked.CompareExchange(ref this.connected, combined, current);
				}
				while (observed != current);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.connected;
				do
				{
					current = observed;
					// Delegate.Remove drops the last occurrence of value's invocation list.
					// Removing the only handler leaves the field null. Removing a handler that was
					// never added leaves the list as it is.
					Action<ConnectStatus> remaining = (Action<ConnectStatus>)Delegate.Remove(current, value);
					observed = Interlocked.CompareExchange(ref this.connected, remaining, current);
				}
				while (observed != current);
			}
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as OnConnected, applied to the disconnected field.
		/// </summary>
		public virtual event Action<ConnectStatus> OnDisconnected
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.disconnected;
				do
				{
					current = observed;
					Action<ConnectStatus> combined = (Action<ConnectStatus>)Delegate.Combine(current, value);
					observed = Interlocked.CompareExchange(ref this.disconnected, combined, current);
				}
				while (observed != current);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.disconnected;
				do
				{
					current = observed;
					Action<ConnectStatus> remaining = (Action<ConnectStatus>)Delegate.Remove(current, value);
					observed = Interlocked.CompareExchange(ref this.disconnected, remaining, current);
				}
				while (observed != current);
			}
		}

		/// <summary>
		/// Uses the same compare-and-swap loop as OnConnected, applied to the heartCalled field.
		/// </summary>
		public virtual event Action<ConnectStatus> OnHeartCalled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.heartCalled;
				do
				{
					current = observed;
					Action<ConnectStatus> combined = (Action<ConnectStatus>)Delegate.Combine(current, value);
					observed = Interlocked.CompareExchange(ref this.heartCalled, combined, current);
				}
				while (observed != current);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				Action<ConnectStatus> current;
				Action<ConnectStatus> observed = this.heartCalled;
				do
				{
					current = observed;
					Action<ConnectStatus> remaining = (Action<ConnectStatus>)Delegate.Remove(current, value);
					observed = Interlocked.CompareExchange(ref this.heartCalled, remaining, current);
				}
				while (observed != current);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int Subscribe(Action<TradeCmd> cmdRtn, Action<TradeCmdOrder> cmdOrderRtn, Action<TradeCmd, char, string> cmdRiskRtn)
		{
			// The three callbacks are not stored or invoked here; an override decides when to call
			// them.
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqLogin(Action<RspLogin> callback)
		{
			// Returns 0 rather than -1 and never invokes callback. A caller waiting for the login
			// response therefore gets nothing from this base.
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqCreateTradeCmd(TradeCmdParam req, Action<TradeCmd, bool> callback)
		{
			// This request and each one below return -1 without reading req or invoking callback.
			// The bool passed to a callback is set only by an override.
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqRestoreTradeCmd(TradeCmd req, Action<TradeCmd, bool> callback)
		{
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqActionTradeCmd(ReqActionTradeCmdFeild req, Action<RspActionTradeCmdFeild, bool> callback)
		{
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqCmdStatusAction(ReqCmdStatusActionField req, Action<RspCmdStatusActionField, bool> callback)
		{
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqQryTradeCmd(ReqQryTradeCmdFeild req, Action<TradeCmd, bool> callback)
		{
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual int ReqQryTradeCmdOrder(ReqQryTradeCmdOrderFeild req, Action<TradeCmdOrder, bool> callback)
		{
			return -1;
		}
	}
}
