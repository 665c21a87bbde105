// Stand-in for NGUI's TweenColor: a color tween; does not animate.
public class TweenColor : UITweener
{
}
