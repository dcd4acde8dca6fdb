/*
 * Display switches for training, filled from config assets by TrainingSystem.
 */
namespace ProgressionFramework.Training;

public class TrainingConfig
{
    public bool ShowAllTrainings { get; set; }
    public bool ShowXpNumbers { get; set; } = true;
}
