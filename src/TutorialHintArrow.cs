/// <summary>
/// Where the hint's arrow points from, clockwise from the top left; the value indexes
/// TutorialHintUI.arrows.
/// </summary>
public enum TutorialHintArrow { None, TopLeft, TopCenter, TopRight, RightTop, RightCenter, RightBot, BotRight, BotCenter, BotLeft, LeftBot, LeftCenter, LeftTop }
