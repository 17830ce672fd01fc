using System;

/// <summary>
/// One step a tutorial target shows its hint for, and the side the hint's arrow points from.
/// </summary>
[Serializable]
public class TutorialStepObject
{
    public TutorialStep tutorialStep;
    public TutorialHintArrow arrowType;
}
