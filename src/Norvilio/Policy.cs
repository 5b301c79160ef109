/*
 * Retries asynchronous operations that fail with a chosen exception type. Policy.Handle creates a
 * PolicyBuilder with an optional filter, and WaitAndRetryAsync or Retry set the retry count and
 * delay on that same mutable builder. Each ExecuteAsync overload reads these fields on every run
 * and retries failures that match. Cancellation exceptions are never retried.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


namespace Norvilio;

public static class Policy
{
	public static PolicyBuilder<TException> Handle<TException>(Func<TException, bool> predicate = null) where TException : Exception
	{
		return new PolicyBuilder<TException>(predicate);
	}

	public class PolicyBuilder<TException> where TException : Exception
	{
		private Func<TException, bool> _predicate;
		private int _retryCount;
		/// <summary>
		/// Takes the zero-based index of the failed attempt and returns the wait before the next
		/// attempt; when null, retries run with no wait.
		/// </summary>
		private Func<int, TimeSpan> _sleepDurationProvider;

		public PolicyBuilder(Func<TException, bool> predicate = null)
		{
			_predicate = predicate;
		}

		public PolicyBuilder<TException> WaitAndRetryAsync(int retryCount, Func<int, TimeSpan> sleepDurationProvider)
		{
			_retryCount = retryCount;
			// A negative count is clamped to zero, which gives one attempt and no retries.
			if (_retryCount < 0)
			{
				_retryCount = 0;
			}

			_sleepDurationProvider = sleepDurationProvider;
			return this;
		}

		/// <summary>
		/// Sets only the count, so a delay provider set earlier by WaitAndRetryAsync stays in
		/// effect.
		/// </summary>
		public PolicyBuilder<TException> Retry(int retryCount)
		{
			_retryCount = retryCount;
			if (_retryCount < 0)
			{
				_retryCount = 0;
			}

			return this;
		}

		public async Task<TResult> ExecuteAsync<TResult>(Func<CancellationToken, Task<TResult>> action, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Makes retryCount + 1 attempts in all. For example, with retryCount 2 the action runs
			// at most three times, waiting provider(0) and then provider(1) between attempts.
			for (var i = 0; i < _retryCount + 1; i++)
			{
				try
				{
					return await action(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (OperationCanceledException)
				{
					// Cancellation, including TaskCanceledException, is rethrown at once.
					throw;
				}
				catch (Exception ex)
				{
					// Stops retrying on the last attempt, on an exception that is not a
					// TException, or when a predicate is set and rejects the exception; the bare
					// throw keeps the original stack trace.
					if (i >= _retryCount || !(ex is TException exception) || (_predicate != null && !_predicate(exception)))
					{
						throw;
					}

					if (_sleepDurationProvider != null)
					{
						// The wait observes the token, so cancelling during a wait ends the loop
						// with a cancellation exception.
						await Task.Delay(_sleepDurationProvider(i), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					}
				}
			}

			// Never reached, because the final attempt always returns or throws; C# still requires
			// every path of a non-void method to end this way.
			throw new InvalidOperationException("This should never happen. Please report this issue.");
		}

		public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> action, CancellationToken cancellationToken = default(CancellationToken))
		{
			for (var i = 0; i < _retryCount + 1; i++)
			{
				try
				{
					// This overload does not pass the token to the action; the token only cuts
					// short the waits.
					return await action().ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (i >= _retryCount || !(ex is TException exception) || (_predicate != null && !_predicate(exception)))
					{
						throw;
					}

					if (_sleepDurationProvider != null)
					{
						await Task.Delay(_sleepDurationProvider(i), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					}
				}
			}

			throw new InvalidOperationException("This should never happen. Please report this issue.");
		}

		public async Task ExecuteAsync(Func<Task> action, CancellationToken cancellationToken = default(CancellationToken))
		{
			for (var i = 0; i < _retryCount + 1; i++)
			{
				try
				{
					await action().ConfigureAwait(continueOnCapturedContext: false);
					// Leaves the loop on success; without this break a successful action would run
					// again.
					break;
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (i >= _retryCount || !(ex is TException exception) || (_predicate != null && !_predicate(exception)))
					{
						throw;
					}

					if (_sleepDurationProvider != null)
					{
						await Task.Delay(_sleepDurationProvider(i), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					}
				}
			}
		}

		public async Task ExecuteAsync(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default(CancellationToken))
		{
			for (var i = 0; i < _retryCount + 1; i++)
			{
				try
				{
					// Same rules as the overload above, but the token is forwarded to the action.
					await action(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					break;
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (i >= _retryCount || !(ex is TException exception) || (_predicate != null && !_predicate(exception)))
					{
						throw;
					}

					if (_sleepDurationProvider != null)
					{
						await Task.Delay(_sleepDurationProvider(i), cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					}
				}
			}
		}
	}
}
