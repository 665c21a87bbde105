// Stand-in for NGUI's TweenPosition: a position tween; does not animate.
public class TweenPosition : UITweener
{
}
