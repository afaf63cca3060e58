namespace Sombrero.BusinessLogic.Learning
{
    /// <summary>
    /// Signature of Trainer.StepComplete and Trainer.TrainingComplete; MainForm reads e.SnapShot
    /// to update shown visualizations.
    /// </summary>
    public delegate void TrainingEventHandler(object sender, TrainingEventArgs e);
}
