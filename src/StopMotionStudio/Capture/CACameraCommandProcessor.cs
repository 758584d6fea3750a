/*
 * Serialises camera access between queued commands and a repeating idle command. Start launches
 * two background loops that share one cancellation token. The command loop wakes on mSignal, takes
 * the first queued command and runs it while holding mCameraLock. The preview loop runs
 * IdleCommand about every 30 ms while it is not paused and no command is busy. Post drops commands
 * until Start has created the token source and after Stop has cancelled it.
 */
using calvirix.stopmotionstudio.log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StopMotionStudio.Capture;

internal abstract class CACameraCommand
{
    public int transactionID;
    public abstract string CommandKey { get; }
    public abstract Task<bool> ExecuteAsync();
    public virtual bool IsExclusive => false;
    public virtual bool Validate() => true;
}

internal class CACameraCommandProcessor
{
    private CancellationTokenSource mCts;
    private bool mIsPause = false;
    private int mTransactionID = 0;
    /// <summary>
    /// Set by the command loop from the moment a command is taken until its cooldown ends, so the
    /// preview loop starts no idle runs in that window.
    /// </summary>
    private volatile bool mCameraBusy = false;
    private const int IdleTimeoutMs = 30;

    public int CommandCooldownMs { get; set; }
    public CACameraCommand IdleCommand;

    private readonly List<CACameraCommand> mQueue = new List<CACameraCommand>();
    private readonly SemaphoreSlim mSignal = new SemaphoreSlim(0);
    private Task mProcessorTask;
    private Task mPreviewTask;
    private readonly object mThreadLock = new object();
    private readonly SemaphoreSlim mCameraLock = new SemaphoreSlim(1, 1);

    public void Post(CACameraCommand command)
    {
        if (!command.Validate())
            return;

        if (mCts == null
            || mCts.IsCancellationRequested)
            return;

        lock (mThreadLock)
        {
            // The semaphore is released only for a new key, so its count tracks distinct queued
            // keys. Replacing a pending command with the same key moves it to the end without an
            // extra wake-up, and a burst of changes to one setting collapses to the latest.
            var isNeedSignal = !mQueue.Any(c => c.CommandKey == command.CommandKey);
            mQueue.RemoveAll(c => c.CommandKey == command.CommandKey);
            mQueue.Add(command);

            if (isNeedSignal)
                mSignal.Release();
        }
    }

    public void Stop()
    {
        mCts?.Cancel();
        lock (mThreadLock)
        {
            mQueue.Clear();
        }
    }


    public void Start()
    {
        if (mProcessorTask != null && !mProcessorTask.IsCompleted)
        {
            DLog.Debug("Processor already running.");
            return;
        }
        mCts = new CancellationTokenSource();
        mProcessorTask = Task.Run(async () =>
        {
            DLog.Debug("Start camera command processor.");
            var token = mCts.Token;

            while (true)
            {
                try
                {
                    await mSignal.WaitAsync(token);

                    DLog.Debug("Exceute command.");
                    var command = TakeCommand();

                    // A wake-up can find the queue empty because Stop clears it without lowering
                    // the signal count.
                    if (command == null)
                        continue;

                    // Raised before waiting for the lock so the preview loop stops starting new
                    // idle runs while this command waits.
                    mCameraBusy = true;

                    // Waits for a preview run already in progress to finish.
                    await mCameraLock.WaitAsync(token);
                    bool success;
                    try
                    {
                        success = await command.ExecuteAsync();
                    }
                    finally
                    {
                        mCameraLock.Release();
                    }

                    // A failed command is followed by a fixed 500 ms pause, and a successful one
                    // by CommandCooldownMs when that is positive. The camera stays marked busy
                    // throughout.
                    if (!success)
                    {
                        DLog.Debug($"Command {command.CommandKey} failed. Cooling down.");
                        await Task.Delay(500, token);
                    }
                    else if (CommandCooldownMs > 0)
                        await Task.Delay(CommandCooldownMs, token);

                    mCameraBusy = false;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    DLog.Exception(ex);
                }
                finally
                {
                    mCameraBusy = false;
                }
            }

            DLog.Debug("Camera command processor stopped.");
        });

        mPreviewTask = Task.Run(async () =>
        {
            DLog.Debug("Start camera preview processor.");
            var token = mCts.Token;

            while (true)
            {
                try
                {
                    if (!mIsPause && !mCameraBusy && IdleCommand != null)
                    {
                        var sw = System.Diagnostics.Stopwatch.StartNew();
                        // The idle command gets the current counter without advancing it, so it
                        // shares the ID the next queued command will receive.
                        IdleCommand.transactionID = mTransactionID;
                        await mCameraLock.WaitAsync(token);
                        try
                        {
                            // Checked again under the lock because a command may have been taken
                            // while this loop was waiting for it.
                            if (!mCameraBusy)
                                await IdleCommand.ExecuteAsync();
                        }
                        finally
                        {
                            mCameraLock.Release();
                        }
                        sw.Stop();

                        // Pads each cycle to IdleTimeoutMs: an idle run of 12 ms is followed by an
                        // 18 ms wait, and one of 40 ms by none.
                        var remainingMs = IdleTimeoutMs - (int)sw.ElapsedMilliseconds;
                        if (remainingMs > 0)
                            await Task.Delay(remainingMs, token);
                    }
                    else
                    {
                        await Task.Delay(IdleTimeoutMs, token);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    DLog.Exception(ex);
                }
            }

            DLog.Debug("Camera preview processor stopped.");
        });
    }

    public void Pause()
    {
        // Only stops the preview loop from starting idle runs; queued commands keep executing.
        Volatile.Write(ref mIsPause, true);
    }

    public void Resume()
    {
        Volatile.Write(ref mIsPause, false);
    }

    private CACameraCommand TakeCommand()
    {
        lock (mThreadLock)
        {
            if (mQueue.Count == 0)
                return null;

            var c = mQueue.First();
            mQueue.RemoveAt(0);

            c.transactionID = mTransactionID++;

            return c;
        }
    }
}
