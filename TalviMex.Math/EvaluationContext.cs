/*
 * Holds the settings of one evaluation run, reports progress, evaluation state and errors to its
 * event subscribers, and pauses the evaluating thread at breakpoints. The evaluator calls
 * CheckBreakpoint; when IsBreakpoint matches, OnDebugStart is raised and the thread polls stopFlag
 * every 200 ms until Resume clears it. Setting TerminateNext to true resumes a paused thread and
 * makes the next CheckBreakpoint throw InterruptCalculationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SDP = System.Drawing.Point;

namespace TalviMex.Math
{
    using Controls;
    using Manager;

    public class EvaluationContext
    {
        /// <summary>
        /// Backs TerminateNext; CheckBreakpoint tests it before any breakpoint test.
        /// </summary>
        private bool terminateNext;
        /// <summary>
        /// Cached DebugTerms.Count &gt; 0, so IsBreakpoint can skip the lookup when no breakpoints
        /// are set.
        /// </summary>
        private bool containsBreakpoints;
        /// <summary>
        /// Set when a breakpoint is hit and cleared by Resume; CheckBreakpoint waits while it is
        /// set.
        /// </summary>
        private bool stopFlag;

        public SessionProfile SessionProfile { get; set; }

        public string FileName { get; set; }

        public Version GeneratorVersion { get; set; }

        public string OutputUnitsSystem { get; set; }

        public FractionsType FractionsTypeNumeric { get; set; }

        public OnErrorAction OnError { get; set; }

        public bool SuppressUI { get; set; }

        public int Depth { get; set; }

        public int StackDepth { get; set; }

        public event TraceEvaluationData OnDataTrace;

        public event DebugOccuredEventHandler OnDebugStart;

        public event EvaluationEventHandler OnEvaluation;

        public event ProgressEventHandler OnProgressChanged;

        public event RegionEvaluationStateEventHandler OnErrorState;

        /// <summary>
        /// Step mode: while set, IsBreakpoint also stops on eligible entries at iteration 0, even
        /// without a listed breakpoint.
        /// </summary>
        internal bool BreakNext
        {
            get;
            set;
        }

        internal bool TerminateNext
        {
            get => terminateNext;
            set
            {
                // Resuming first lets a thread waiting in CheckBreakpoint leave its loop; its next
                // CheckBreakpoint call then throws.
                if (value == true)
                {
                    Resume();
                }
                terminateNext = value;
            }
        }

        private Dictionary<Term, SDP> DebugTerms
        {
            get;
            set;
        }

        /// <summary>
        /// Takes defaults from the global profile, the units manager and the session profile's
        /// OnError.
        /// </summary>
        public EvaluationContext(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
            DebugTerms = new Dictionary<Term, SDP>(RegionEvaluable.TermsByRefComparer);

            GeneratorVersion = GlobalProfile.Info.Version;
            OutputUnitsSystem = UnitsManager.DefaultUnitsSystemName;
            FractionsTypeNumeric = GlobalProfile.FractionsTypeNumeric;
            OnError = sessionProfile.OnError;

            SuppressUI = false;
            containsBreakpoints = false;
            Depth = 1;
            StackDepth = 0;
        }

        /// <summary>
        /// Takes the file name, version, units system, error action and UI suppression from the
        /// worksheet parameters; the numeric fractions type still comes from the global profile.
        /// </summary>
        public EvaluationContext(SessionProfile sessionProfile, WorksheetParams parameters)
        {
            SessionProfile = sessionProfile;
            // разрешенные на брейкпоинты Term
            DebugTerms = new Dictionary<Term, SDP>(RegionEvaluable.TermsByRefComparer);

            FileName = parameters.FileName;
            GeneratorVersion = parameters.GeneratorVersion;
            OutputUnitsSystem = parameters.OutputUnitsSystem;
            FractionsTypeNumeric = GlobalProfile.FractionsTypeNumeric;
            OnError = parameters.OnError;

            SuppressUI = parameters.SuppressUI;
            containsBreakpoints = false;
            Depth = 1;
            StackDepth = 0;
        }

        /// <summary>
        /// Like the other raise methods below, does nothing when no handler is attached.
        /// </summary>
        internal void TraceData(string message, Store store)
        {
            if (OnDataTrace != null)
            {
                OnDataTrace(message, store);
            }
        }

        public void ChangeEvaluationState(string action)
        {
            if (OnEvaluation != null)
            {
                OnEvaluation(action);
            }
        }

        public void ChangeErrorState(RegionEvaluable region, bool hasError)
        {
            if (OnErrorState != null)
            {
                OnErrorState(region, hasError);
            }
        }

        public void ProgressChange(RegionBase region, string message, int current, int count, Stopwatch watch)
        {
            if (OnProgressChanged != null)
            {
                OnProgressChanged(region, message, current, count, watch);
            }
        }

        /// <summary>
        /// Ставит(снимает) отметку)
        /// </summary>
        public void AddBreakpoint(Term term, bool toggle)
        {
            // Adding a term that is already present removes it only when toggle is true; otherwise
            // it stays set.
            if (!DebugTerms.ContainsKey(term))
            {
                DebugTerms.Add(term, SDP.Empty);
            }
            else
            {
                if (toggle)
                {
                    DebugTerms.Remove(term);
                }
            }
            containsBreakpoints = DebugTerms.Count > 0;
        }

        /// <summary>
        /// Blocks the calling thread until stopFlag is cleared by Resume or by setting
        /// TerminateNext. A pending terminate request throws before any breakpoint test.
        /// </summary>
        public void CheckBreakpoint(Store context, Entry value, int iter)
        {
            if (TerminateNext)
            {
                throw new InterruptCalculationException();
            }
            if (IsBreakpoint(value, iter))
            {
                stopFlag = true;
                if (OnDebugStart != null)
                {
                    OnDebugStart(context, value);
                }
                while (stopFlag)
                {
                    Thread.Sleep(200);
                }
            }
        }

        private bool IsBreakpoint(Entry value, int iter)
        {
            // value.Tag is the Term looked up in DebugTerms, so entries without a tag never stop.
            if (value.Tag == null)
            {
                return false;
            }
            // In step mode only iteration 0 stops, and never on numeric entries or on line, if,
            // for and while structures.
            if (iter == 0 && BreakNext == true && value.Type != TermType.Numeric &&
                (value.Type != TermType.Structure || (value.Text != Functions.Line && value.Text != Functions.If && value.Text != Functions.For && value.Text != Functions.While))
                )
            {
                return true;
            }
            if (!containsBreakpoints)
            {
                return false;
            }
            return DebugTerms.ContainsKey(value.Tag);
        }

        public void Resume()
        {
            stopFlag = false;
        }
    }
}
