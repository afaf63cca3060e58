/*
 * Stellt Werkzeuge zum Lernen bereit
 */
namespace Sombrero.BusinessLogic.Learning
{
    /// <summary>
    /// Eine Auflistung möglicher Lernzustände.
    /// </summary>
    public enum TrainerState
    {
        /// <summary>
        /// Der Zustand ist nicht bekannt.
        /// </summary>
        Unknown     = -1,
        /// <summary>
        /// Der Lernvorgang wurde nicht gestartet.
        /// </summary>
        NotStarted  = 0,
        /// <summary>
        /// Der Lernvorgang läuft.
        /// </summary>
        Running     = 1,
        /// <summary>
        /// Der Lernvorgang wurde pausiert.
        /// </summary>
        Paused      = 2,
        /// <summary>
        /// Der Lernvorgang wurde endgültig gestoppt.
        /// </summary>
        Stopped     = 3
    }

    /// <summary>
    /// Eine Methode, die das Ereignis einer Zustandsänderung behandelt.
    /// </summary>
    public delegate void StateEventHandler(object sender, StateEventArgs e);
}
