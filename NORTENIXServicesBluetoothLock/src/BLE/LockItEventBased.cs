/*
 * Opens and closes a Bluetooth lock by writing a command and then waiting for the lock to report
 * its new state through characteristic notifications. OpenAsync and CloseAsync follow the same
 * sequence: read the current state and stop early if the lock is unreachable or already in the
 * target state. They then subscribe to the characteristics, start updates, send the command
 * through OpenCloseLock and await a TaskCompletionSource. That source is completed by the first
 * state notification or cancelled after OPEN_CLOSE_TIMEOUT_MS. ReconnectAsync and Authenticate
 * pass factories to the base class so that the instances it creates are of this event-based type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Polly;
using NORTENIX.Model.Bike.BluetoothLock;
using NORTENIX.Model.Device;
using NORTENIX.Services.BluetoothLock.Exception;
using NORTENIX.Services.BluetoothLock.Tdo;
using Xamarin.Essentials;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace NORTENIX.Services.BluetoothLock.BLE
{
	public class LockItEventBased : LockItBase
	{
		/// <summary>
		/// Set in the constructor to the static handlers below; the notification lambdas call the
		/// handlers through these fields.
		/// </summary>
		private Action<TaskCompletionSource<LockitLockingState?>, byte[]> GetStateValue;
		private Func<byte[], double> GetChargeValue;


		private LockItEventBased(IDevice device, IAdapter adapter, ICipher cipher) : base(device, adapter, cipher)

		{
			GetStateValue = HandleLockStateEvent;
			GetChargeValue = HandleBatteryChargeEvent;
		}

		/// <summary>
		/// Uses only the first byte of the payload: {5, 7} completes the task with state 5 cast to
		/// LockitLockingState. An empty payload gives null. A null payload throws at value[0],
		/// which is caught and also gives null. Because TrySetResult is used, later notifications,
		/// or one that arrives after the timeout has cancelled the task, have no effect.
		/// </summary>
		private static void HandleLockStateEvent(TaskCompletionSource<LockitLockingState?> tcs, byte[] value)
		{
			try
			{
				if (value != null && value.Length == 0)
				{
					tcs.TrySetResult(null);
					return;
				}

				tcs.TrySetResult((LockitLockingState)value[0]);
			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Error on sinking lock state characteristic on opening/closing .{Exception}", exception);
				tcs.TrySetResult(null);
			}
		}

		/// <summary>
		/// Returns the first byte as a percentage, so {80} gives 80.0. An empty payload gives NaN,
		/// and a null payload throws, which is caught and also gives NaN.
		/// </summary>
		private static double HandleBatteryChargeEvent(byte[] value)
		{
			try
			{
				if (value.Length == 0)
				{
					return Double.NaN;
				}

				return value[0];
			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Error on sinking battery state characteristic on opening.{Exception}", exception);
				return Double.NaN;
			}
		}

		public override async Task ReconnectAsync(LockInfoAuthTdo authInfo, TimeSpan connectTimeout)
		{
			// The factory makes the base class build the new connection as a LockItEventBased on
			// the same device, adapter and cipher.
			await ReconnectAsync(authInfo, connectTimeout, () => { return new LockItEventBased(this.Device, this.Adapter, this.Cipher); });
		}

		public static async Task<LockItBase> Authenticate(IDevice device, LockInfoAuthTdo authInfo, IAdapter adapter, ICipher cipher)
		{
			return await Authenticate(device, authInfo, adapter, cipher, () => { return new LockItEventBased(device, adapter, cipher); });
		}


		public override async Task<LockitLockingState?> OpenAsync()
		{
			// Off the main thread this throws unless the platform is Unknown, in which case the
			// check is skipped.
			if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread)
			{
				throw new System.Exception("Can not open lock. Bluetooth code must be run on main thread");
			}

			// The null-conditional treats a null result from GetLockStateAsync the same as a
			// missing state, so both count as unreachable.
			LockitLockingState? lockingState = (await GetLockStateAsync())?.State;
			if (lockingState == null)
			{
				Log.ForContext<LockItEventBased>().Information("Can not open lock. Device is not reachable (get state).");
				return null;
			}
			else if (LockInfoHelper.GetLockingState(lockingState.Value) == LockingState.Open)
			{
				Log.ForContext<LockItEventBased>().Information($"No need to open lock. Lock is already open.");
				// An already open lock yields null here, whereas CloseAsync returns the state when
				// the lock is already closed.
				return null;
			}

			Log.ForContext<LockItEventBased>().Debug($"Request to closed lock. Current lockikng state is {lockingState}, counter value {ActivateLockWriteCounter}.");

			// Written only by the battery notification handler below, which captures this local.
			double batteryPercentage = Double.NaN;
			ICharacteristic lockStateCharacteristic = await GetStateCharacteristicAsync();
			ICharacteristic batteryStateCharacteristic = await GetBatteryCharacteristicAsync();

			var tcs = new TaskCompletionSource<LockitLockingState?>();
			CancellationTokenSource cts = new CancellationTokenSource(OPEN_CLOSE_TIMEOUT_MS);
			// If no state notification arrives within OPEN_CLOSE_TIMEOUT_MS, the task is
			// cancelled, and awaiting it throws a TaskCanceledException once the finally block has
			// run.
			var registration = cts.Token.Register(() => { tcs.TrySetCanceled(); });

			EventHandler<Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs> lockStateCharcteristicChanged = (sender, args) =>
			{
				GetStateValue(tcs, args.Characteristic.Value);
			};

			EventHandler<Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs> batteryStateCharcteristicChanged = (sender, args) =>
			{
				batteryPercentage = GetChargeValue(args.Characteristic.Value);
			};

			try
			{
				// Handlers are attached before StartUpdatesAsync so that a notification sent right
				// after updates begin is not missed.
				lockStateCharacteristic.ValueUpdated += lockStateCharcteristicChanged;
				batteryStateCharacteristic.ValueUpdated += batteryStateCharcteristicChanged;
			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Subscribing to events when opening lock failed.{Exception}", exception);
				return null;
			}

			try
			{
				await lockStateCharacteristic.StartUpdatesAsync();
				await batteryStateCharacteristic.StartUpdatesAsync();

			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Starting updates wen opening lock failed.{Exception}", exception);
				// Detaches both handlers so a failed start does not leave them attached to the
				// characteristics.
				lockStateCharacteristic.ValueUpdated -= lockStateCharcteristicChanged;
				batteryStateCharacteristic.ValueUpdated -= batteryStateCharcteristicChanged;
				return null;
			}

			try
			{
				// If the command is not accepted, the state read before the command is returned,
				// and the finally block still stops updates.
				if (!(await OpenCloseLock(true)))
				{
					Log.ForContext<LockItEventBased>().Information("Opening lock failed.");
					return lockingState.Value;
				}
				lockingState = await tcs.Task;
			}
			finally
			{
				// Errors while stopping updates are logged and swallowed, so they do not replace
				// the result or the exception from the try block.
				try
				{
					await lockStateCharacteristic.StopUpdatesAsync();
					await batteryStateCharacteristic.StopUpdatesAsync();
					lockStateCharacteristic.ValueUpdated -= lockStateCharcteristicChanged;
					batteryStateCharacteristic.ValueUpdated -= batteryStateCharcteristicChanged;
				}
				catch (System.Exception exception)
				{
					Log.ForContext<LockItEventBased>().Error("Sopping updates/ unsubscribing from events when opening lock failed.{Exception}", exception);
				}
			}


			if (lockingState == null)
			{
				return null;
			}
			else
				switch (lockingState.Value)
				{
					// Only UNLOCKED counts as success. Each blocked-bolt state has its own
					// exception, and any other reported state throws with the general locking
					// state it maps to.
					case LockitLockingState.UNLOCKED:
						return lockingState;
					case LockitLockingState.BOLD_IS_BLOCKED:
						throw new CouldntOpenBoldIsBlockedException();
					case LockitLockingState.BOLD_WAS_BLOCKED:
						throw new CouldntOpenBoldWasBlockedException();
					default:
						throw new CouldntOpenInconsistentStateExecption(LockInfoHelper.GetLockingState(lockingState.Value));
				}

		}

		public override async Task<LockitLockingState?> CloseAsync()
		{
			if (DeviceInfo.Platform != DevicePlatform.Unknown && !MainThread.IsMainThread)
			{
				throw new System.Exception("Can not close lock. Bluetooth code must be run on main thread");
			}

			// Unlike OpenAsync, there is no null-conditional here, so the State of the returned
			// object is read directly.
			LockitLockingState? lockingState = (await GetLockStateAsync()).State;

			if (lockingState == null)
			{
				Log.ForContext<LockItEventBased>().Error("Can not close lock. Device is not reachable (get state).");
				return null;
			}
			else if (LockInfoHelper.GetLockingState(lockingState.Value) == LockingState.Closed)
			{
				Log.ForContext<LockItEventBased>().Error("No need to close lock. Lock is already closed.");
				return lockingState.Value;
			}
			// Cleared so that a rejected command returns null at the failure branch below; the
			// debug log before the command also shows this null value.
			lockingState = null;
			ICharacteristic lockStateCharacteristic = await GetStateCharacteristicAsync();

			var tcs = new TaskCompletionSource<LockitLockingState?>();
			CancellationTokenSource cts = new CancellationTokenSource(OPEN_CLOSE_TIMEOUT_MS);
			// As in OpenAsync, a missing notification cancels the task after
			// OPEN_CLOSE_TIMEOUT_MS.
			var registration = cts.Token.Register(() => { tcs.TrySetCanceled(); });

			EventHandler<Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs> lockStateCharcteristicChanged = (sender, args) =>
			{
				GetStateValue(tcs, args.Characteristic.Value);
			};

			try
			{
				lockStateCharacteristic.ValueUpdated += lockStateCharcteristicChanged;
			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Subscribing to events when closing lock failed.{Exception}", exception);
				return null;
			}

			try
			{
				// On failure, the handler is detached again before returning null.
				await lockStateCharacteristic.StartUpdatesAsync();
			}
			catch (System.Exception exception)
			{
				Log.ForContext<LockItEventBased>().Error("Starting update when closing lock failed.{Exception}", exception);
				lockStateCharacteristic.ValueUpdated -= lockStateCharcteristicChanged;
				return null;
			}

			try
			{
				Log.ForContext<LockItEventBased>().Debug($"Request to closed lock. Current state is {lockingState}, counter value {ActivateLockWriteCounter}.");
				if (!(await OpenCloseLock(false)))
				{
					Log.ForContext<LockItEventBased>().Information("Closing lock failed.");
					return lockingState;
				}
				lockingState = await tcs.Task;
			}
			finally
			{
				try
				{
					await lockStateCharacteristic.StopUpdatesAsync();
					lockStateCharacteristic.ValueUpdated -= lockStateCharcteristicChanged;
				}
				catch (System.Exception exception)
				{
					Log.ForContext<LockItEventBased>().Error("Sopping update/ unsubscribing from events when closing lock failed.{Exception}", exception);
				}
			}

			if (lockingState == null)
			{
				return null;
			}
			else
				switch (lockingState.Value)
				{
					// Only LOCKED counts as success. A blocked bolt and a moving bike each throw
					// their own exception, and any other state throws with its mapped general
					// locking state.
					case LockitLockingState.COULDNT_CLOSE_BOLD_BLOCKED:
						throw new CouldntCloseBoldBlockedException();
					case LockitLockingState.MOVING:
						throw new CouldntCloseMovingException();
					case LockitLockingState.LOCKED:
						return lockingState;
					default:
						throw new CouldntCloseInconsistentStateExecption(LockInfoHelper.GetLockingState(lockingState.Value));
				}
		}
	}
}
