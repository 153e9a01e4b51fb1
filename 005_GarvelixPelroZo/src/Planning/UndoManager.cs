/*
 * Keeps an undo history of the trip as serialized flight plan snapshots in a stack of byte arrays.
 * Journey change events compare a fresh snapshot with the current frame and record one only when
 * the bytes differ, first discarding any frames that were undone. Undo and redo move undoLevels,
 * an offset from the newest frame, and reload the trip from that frame while changes are ignored.
 * Recording stays off until StartUndoStack is called; before then, and whenever the selected
 * journey has no legs, a frame is null.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
    internal class UndoManager
    {
        private Trip trip;
        private DataManager dataManager;
        private AircraftManager aircraftManager;

        /// <summary>
        /// Newest frame on top; undoLevels counts how many frames back from the top the trip
        /// currently is, so 0 means the latest state.
        /// </summary>
        private Stack<byte[]> undoStack;
        private int undoLevels;
        private bool started;
        private bool modified;
        public event EventHandler UndoChanged;

        /// <summary>
        /// True until StartUndoStack, so journey changes made before then record nothing.
        /// </summary>
        private bool ignoreChanges = true;

        public UndoManager(Trip trip, DataManager dataManager, AircraftManager aircraftManager)
        {
            this.trip = trip;
            this.dataManager = dataManager;
            this.aircraftManager = aircraftManager;

            this.undoStack = new Stack<byte[]>();
            // Seeds the stack with one base frame; as started is still false here, that frame is
            // null.
            ResetUndoStack();

            trip.AnyJourneyChanged += OnAnyJourneyChanged;
        }

        public bool Modified
        {
            get { return this.modified; }
            set { this.modified = value; }
        }

        private void OnAnyJourneyChanged(object sender, EventArgs e)
        {
            byte[] newFrame;
            // Two null frames count as unchanged, so edits that leave the selected journey with no
            // legs are not recorded.
            if (!IgnoreChanges && HasChangedSinceLastUndoFrame(out newFrame))
            {
                Modified = true;
                RecordUndoFrame();
            }
        }

        public bool IgnoreChanges
        {
            get
            {
                return this.ignoreChanges;
            }
            set
            {
                this.ignoreChanges = value;
            }
        }

        public void StartUndoStack()
        {
            this.started = true;
            this.ignoreChanges = false;
        }

        /// <summary>
        /// Clears history down to a single frame of the current trip and marks it unmodified; undo
        /// cannot go past that frame.
        /// </summary>
        public void ResetUndoStack()
        {
            this.undoStack.Clear();

            this.undoLevels = 0;
            RecordUndoFrame();

            this.modified = false;

            OnUndoChanged(EventArgs.Empty);
        }

        private void RecordUndoFrame()
        {
            // Frames above the current position are the redo history and are dropped: with F3, F2,
            // F1 newest first and undoLevels 1, F3 is popped and the new frame goes on top of F2.
            for (int i = 0; i < this.undoLevels; i++)
            {
                this.undoStack.Pop();
            }

            this.undoLevels = 0;

            var undoFrame = CreateUndoFrame();
            this.undoStack.Push(undoFrame);

            OnUndoChanged(EventArgs.Empty);
        }

        private byte[] CreateUndoFrame()
        {
            if (this.started)
            {
                byte[] undoFrame;

                // An empty selected journey serializes as null, like the pre-start state.
                if (trip.SelectedJourney.Legs.Count == 0)
                {
                    return null;
                }

                using (Stream file = new MemoryStream())
                {
                    FlightplanFile.Save(file, dataManager, this.trip, false);
                    undoFrame = (file as MemoryStream).ToArray();
                }

                return undoFrame;
            }
            else
            {
                return null;
            }
        }

        private bool HasChangedSinceLastUndoFrame(out byte[] newFrame)
        {
            var existingFrame = GetCurrentUndoFrame();
            newFrame = CreateUndoFrame();

            if (existingFrame == null && newFrame == null)
            {
                return false;
            }

            if (existingFrame == null || newFrame == null)
            {
                return true;
            }

            if (existingFrame.Length != newFrame.Length)
            {
                return true;
            }
                        
            for (int i = 0; i < existingFrame.Length; ++i)
            {
                if (existingFrame[i] != newFrame[i])
                {
                    return true;
                }
            }

            return false;
        }

        protected virtual void OnUndoChanged(EventArgs e)
        {
            if (UndoChanged != null)
            {
                UndoChanged(this, e);
            }
        }

        public bool CanUndo()
        {
            // The bottom frame is the floor: with 4 frames, undo is allowed while undoLevels is 0,
            // 1 or 2, so it reaches at most index 3.
            return undoStack.Count > 1 && undoLevels < undoStack.Count - 1;
        }

        public void Undo()
        {
            if (!CanUndo())
                return;

            undoLevels++;
            GoToUndoFrame();
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.Undo);
        }

        private byte[] GetCurrentUndoFrame()
        {
            // Stack.ToArray lists frames newest first, so index undoLevels picks the frame that
            // many steps back.
            return undoStack.ToArray()[undoLevels];
        }

        public void ClearRouteAndSelection()
        {
            trip.Clear();
        }

        private void GoToUndoFrame()
        {
            var undoFrame = GetCurrentUndoFrame();

            // Ignoring changes stops the clear and reload below from firing OnAnyJourneyChanged
            // into new frames, which would drop the redo history.
            this.IgnoreChanges = true;

            trip.BeginBulkChanges();
            int oldIndex = trip.Journeys.IndexOf(trip.SelectedJourney);
            ClearRouteAndSelection();
            if (undoFrame != null)
            {
                try
                {
                    using (Stream file = new MemoryStream(undoFrame))
                    {
                        FlightplanFile.Open(file, trip, dataManager, aircraftManager.ValidAircraft, true, false);
                    }
                }
                catch (Exception ex)
                {
                    // The failure carries the frame as Base64, with the original exception as
                    // inner exception.
                    throw new Exception("Invalid route encountered when trying to restore undo frame " + Convert.ToBase64String(undoFrame), ex);
                }

                if (trip.Journeys.Count > 0)
                {
                    // Restores the previous selection by index, clamped to the last journey: index
                    // 3 with 2 journeys selects index 1.
                    trip.SelectedJourney = trip.Journeys[Math.Min(oldIndex, trip.Journeys.Count - 1)];
                }
            }
            trip.EndBulkChanges();

            this.IgnoreChanges = false;
            // Moving through history marks the trip modified, even when it lands on the reset
            // frame.
            this.Modified = true;

            OnUndoChanged(EventArgs.Empty);
        }

        public bool CanRedo()
        {
            // Redo is possible while the trip is behind the newest frame.
            return undoLevels > 0;
        }

        public void Redo()
        {
            if (!CanRedo())
                return;

            undoLevels--;
            GoToUndoFrame();
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.Redo);
        }
    }
}
