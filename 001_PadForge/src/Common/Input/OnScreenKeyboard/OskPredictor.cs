/*
 * Runs word prediction with the Windows TextPredictionGenerator on a background task, keeping only
 * the newest ask and the newest answer. Request stores the ask under the lock and starts a loop
 * only if none is running. The loop drains asks until none is left, then clears the running flag
 * inside the same lock, so an ask that arrives is either picked up or starts a fresh loop. Each
 * result overwrites the answer, and TryTake takes and clears it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Text;

namespace PadForge.Common.Input.OnScreenKeyboard;

internal sealed class OskPredictor
{
    /// <summary>
    /// Version is echoed back in the answer so the caller can match a result to its ask.
    /// </summary>
    private sealed record Ask(string Language, string Word, string Previous, int Version);

    private sealed record Answer(int Version, string[] Words);

    private readonly object _gate = new();
    private Ask _pending;
    private bool _running;
    private Answer _answer;

    private string _generatorLanguage;
    private TextPredictionGenerator _generator;

    public void Request(string language, string word, string previous, int version)
    {
        lock (_gate)
        {
            // Null inputs become en-US and empty strings; an ask not yet served is replaced.
            _pending = new Ask(language ?? "en-US", word ?? "", previous ?? "", version);
            if (_running)
                return; // the live loop will pick the newest ask up

            _running = true;
        }

        // MTA: the WinRT async completions run on the thread pool, no message pump needed.
        _ = Task.Run(RunAsync);
    }

    public bool TryTake(out int version, out string[] words)
    {
        // Exchange clears the slot, so each answer is taken at most once.
        var answer = Interlocked.Exchange(ref _answer, null);
        version = answer?.Version ?? 0;
        words = answer?.Words;
        return answer != null;
    }

    private async Task RunAsync()
    {
        while (true)
        {
            Ask ask;
            lock (_gate)
            {
                ask = _pending;
                _pending = null;
                if (ask == null)
                {
                    _running = false;
                    return;
                }
            }

            string[] result = Array.Empty<string>();
            try
            {
                // The generator is reused while the language stays the same.
                if (_generator == null || _generatorLanguage != ask.Language)
                {
                    _generator = new TextPredictionGenerator(ask.Language);
                    _generatorLanguage = ask.Language;
                }
                if (!_generator.LanguageAvailableButNotInstalled)
                {
                    // A typed word asks for completions; with none, the previous word asks for
                    // next words; with neither the result stays empty.
                    if (ask.Word.Length > 0)
                    {
                        var candidates = await _generator.GetCandidatesAsync(ask.Word, 10u);
                        result = candidates?.ToArray() ?? Array.Empty<string>();
                    }
                    else if (ask.Previous.Length > 0)
                    {
                        var next = await _generator.GetNextWordCandidatesAsync(10u, new[] { ask.Previous });
                        result = next?.ToArray() ?? Array.Empty<string>();
                    }
                }
            }
            catch (Exception)
            {
                // A failed ask still posts an empty answer below.
                _generator = null; // rebuild on the next ask
                _generatorLanguage = null;
            }

            Volatile.Write(ref _answer, new Answer(ask.Version, result));
        }
    }
}
