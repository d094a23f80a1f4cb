/*
 * Provides entrance and exit animations that fall back to a short fade when reduced motion is on,
 * plus a sparkle overlay for celebrations. SparkleLayer keeps a list of sparks; Burst and Confetti
 * append to it and start a 16 ms dispatcher timer, Step drops expired sparks and requests a
 * redraw, and Painter computes each spark's position, fade and size from its age alone, so no
 * per-frame state is stored. Centre supplies burst points in the overlay's coordinates.
 */
using Alsatix.AccessibilityLab.Services;
namespace Alsatix.AccessibilityLab.Controls;
internal static class CelebrationMotion
{
    public static bool Reduced=>GameMotionPreferences.Reduced;
    public static Task Enter(VisualElement view,double x=0,double y=18,uint duration=380)
    {
        view.CancelAnimations();
        view.IsVisible=true;
        // Reduced motion clears any offset and scale and only fades in over 160 ms.
        if(Reduced){view.TranslationX=view.TranslationY=0;view.Scale=1;view.Opacity=0;return view.FadeToAsync(1,160);}
        view.Opacity=0;view.TranslationX=x;view.TranslationY=y;view.Scale=.96;
        // The fade uses 60% of the duration, so with the default 380 ms the view is opaque after
        // 228 ms while it is still sliding and scaling.
        return Task.WhenAll(view.FadeToAsync(1,(uint)(duration*.6),Easing.CubicOut),view.TranslateToAsync(0,0,duration,Easing.CubicOut),view.ScaleToAsync(1,duration,Easing.CubicOut));
    }
    public static async Task Exit(VisualElement view,double toX=0,double toY=14,uint length=280)
    {
        if(!view.IsVisible)return;
        view.CancelAnimations();
        if(Reduced)await view.FadeToAsync(0,160);
        else await Task.WhenAll(view.FadeToAsync(0,length,Easing.CubicIn),view.TranslateToAsync(toX,toY,length,Easing.CubicIn));
        // Clearing transforms and opacity after hiding means a view later shown directly appears
        // in place at full opacity.
        view.IsVisible=false;view.TranslationX=view.TranslationY=0;view.Opacity=1;view.Scale=1;
    }
    /// <summary>
    /// Adds each ancestor's position and translation until root is reached, excluding root's own
    /// offset. Example: a 100×40 element at X=20 inside a parent at X=10 below root gives
    /// x=50+20+10=80. A null root walks to the top of the tree.
    /// </summary>
    public static PointF Centre(VisualElement element,VisualElement? root)
    {
        double x=element.Width/2,y=element.Height/2;
        Element? current=element;
        while(current is VisualElement visual && current!=root)
        {
            x+=visual.X+visual.TranslationX;y+=visual.Y+visual.TranslationY;
            current=current.Parent;
        }
        return new PointF((float)x,(float)y);
    }
}
internal sealed class SparkleLayer : GraphicsView
{
    private const int MaximumSparks=160;
    private IDispatcherTimer? _timer;
    private readonly List<Spark> _sparks=[];
    private readonly System.Diagnostics.Stopwatch _clock=System.Diagnostics.Stopwatch.StartNew();
    /// <summary>
    /// The particle's starting position, its initial velocity, its size,
    /// its colour, when it was born, and how long its life lasts.
    /// </summary>
    private sealed record Spark(
        PointF Origin,
        PointF Velocity,
        float Size,
        Color Colour,
        double Born,
        double Life,
        float Gravity,
        bool Star,
        double Phase);
    public SparkleLayer()
    {
        // The overlay neither blocks taps nor is announced by screen readers.
        InputTransparent=true;
        AutomationProperties.SetIsInAccessibleTree(this,false);
        Drawable=new Painter(this);
    }
    public void Burst(PointF centre,IReadOnlyList<Color> colours,int count,int seed,float upward=230,float spread=240,double life=1.15)
    {
        if(CelebrationMotion.Reduced||colours.Count==0||count<=0)return;
        System.Random random=new(seed);
        double now=_clock.Elapsed.TotalSeconds;
        for(int index=0;index<count;index++)
        {
            // Spreads sparks evenly round the circle with jitter under 0.6 of a slot; with count
            // 10, index 3 and a random 0.5, angle is 2π·3.3/10 ≈ 0.66π.
            double angle=Math.PI*2*(index+random.NextDouble()*.6)/count;
            double distance=upward*(.45+random.NextDouble()*.65);
            // Subtracting 18% of upward biases the spark toward the top of the screen; spread is
            // stored as the spark's Gravity.
            _sparks.Add(new Spark(centre,new PointF((float)(Math.Cos(angle)*distance),(float)(Math.Sin(angle)*distance-upward*.18)),
                (float)(3+random.NextDouble()*4.5),colours[random.Next(colours.Count)],now+random.NextDouble()*.08,
                life*(.7+random.NextDouble()*.45),spread,random.NextDouble()<.55,random.NextDouble()*Math.PI*2));
        }
        // Drops the oldest sparks first; 150 live plus 30 new leaves 160 after removing 20.
        if(_sparks.Count>MaximumSparks)_sparks.RemoveRange(0,_sparks.Count-MaximumSparks);
        Animate();
    }
    public void Confetti(PointF origin,PointF target,IReadOnlyList<Color> colours,int count,int seed)
    {
        if(CelebrationMotion.Reduced||colours.Count==0)return;
        System.Random random=new(seed);
        double now=_clock.Elapsed.TotalSeconds;
        for(int index=0;index<count;index++)
        {
            _sparks.Add(new Spark(new PointF(origin.X+(float)(random.NextDouble()-.5)*14,origin.Y),
                new PointF(target.X+(float)(random.NextDouble()-.5)*70,target.Y+(float)(random.NextDouble()*60)),
                (float)(2.2+random.NextDouble()*3),colours[random.Next(colours.Count)],now,.45+random.NextDouble()*.3,90,false,0));
        }
        if(_sparks.Count>MaximumSparks)_sparks.RemoveRange(0,_sparks.Count-MaximumSparks);
        Animate();
    }
    public void Clear(){_sparks.Clear();_timer?.Stop();Invalidate();}
    private void Animate()
    {
        // Detaching before attaching keeps Step subscribed once however often Burst or Confetti
        // call this.
        _timer??=Dispatcher.CreateTimer();
        _timer.Interval=TimeSpan.FromMilliseconds(16);
        _timer.Tick-=Step;
        _timer.Tick+=Step;
        if(!_timer.IsRunning)_timer.Start();
    }
    private void Step(object? sender,EventArgs arguments)
    {
        double now=_clock.Elapsed.TotalSeconds;
        _sparks.RemoveAll(s=>now-s.Born>s.Life);
        Invalidate();
        // The timer stops only after a final Invalidate, so the last frame is drawn empty.
        if(_sparks.Count==0)_timer?.Stop();
    }
    /// <summary>Draws the live sparks, fading and shrinking as each one ages.</summary>
    private sealed class Painter : IDrawable
    {
        private SparkleLayer _layer;
        public Painter(SparkleLayer layer){_layer=layer;}
        public void Draw(ICanvas canvas,RectF rect)
        {
            double now=_layer._clock.Elapsed.TotalSeconds;
            foreach(Spark spark in _layer._sparks)
            {
                float age=(float)(now-spark.Born);
                // Burst staggers birth times up to 0.08 s ahead, so not-yet-born sparks are
                // skipped.
                if(age<0)continue;
                float life01=age/(float)spark.Life;
                if(life01>=1)continue;
                // Gravity carries the spark downward as it ages.
                float x=spark.Origin.X+spark.Velocity.X*age;
                float y=spark.Origin.Y+spark.Velocity.Y*age+.5f*spark.Gravity*age*age;
                // At half life the base alpha is 0.75, and the flicker factor scales it by 0.64 to
                // 1.
                float alpha=(1-life01*life01)*(float)(.82+.18*Math.Sin(spark.Phase+age*22));
                // Sparks shrink linearly to 65% of their size by the end of life.
                float size=spark.Size*(1-life01*.35f);
                canvas.FillColor=spark.Colour.WithAlpha(Math.Clamp(alpha,0,1));
                if(spark.Star)Star(canvas,x,y,size,(float)(spark.Phase+age*3));
                else canvas.FillCircle(x,y,size*.55f);
            }
        }
        private static void Star(ICanvas canvas,float cx,float cy,float radius,float rotation)
        {
            PathF path=new();
            // Eight points alternating between long and short, so the tips read as a star rather than a blob.
            for(int index=0;index<8;index++)
            {
                // Steps are 45°, so the long radius falls on four tips; rotation grows 3 radians
                // per second of age.
                float angle=rotation+MathF.PI*index/4f;
                float length=index%2==0?radius:radius*.32f;
                PointF point=new(cx+MathF.Cos(angle)*length,cy+MathF.Sin(angle)*length);
                if(index==0)path.MoveTo(point);else path.LineTo(point);
            }
            path.Close();
            canvas.FillPath(path);
        }
    }
}
