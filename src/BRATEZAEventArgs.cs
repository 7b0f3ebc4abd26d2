using System;

namespace BRATEZA
{
    /// <summary>
    /// Data of an event that a running job raises: a message of the job, or its end.
    /// </summary>
    public class BRATEZAEventArgs : EventArgs
    {
        public string Message { get; set; }

        /// <summary>
        /// True for the event that tells that the job has finished.
        /// </summary>
        public bool JobFinished { get; set; }
    }
}
