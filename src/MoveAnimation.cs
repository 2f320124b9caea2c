/*
 * Moves a dependency property from one value to another with a single eased keyframe animation
 * inside its own storyboard. T picks double or Thickness keyframes; any other T falls back to
 * double. Move sets both keyframe values and starts the storyboard. Because FillBehavior is Stop,
 * the animated value drops away at the end, so the Completed handler writes the last target value
 * straight into the property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace PeldeVia
{
    /// <summary>
    /// new T() is needed only to make a sample value whose runtime type picks the animation and
    /// keyframe classes.
    /// </summary>
    public class MoveAnimation<T> where T : new()
    {
        private Storyboard _Storyboard = new Storyboard();
        private IKeyFrame _In;
        private IKeyFrame _Out;

        /// <summary>
        /// Duration in milliseconds, read from and written to the end keyframe; the start keyframe
        /// stays at 0 ms, and the default is 500 ms.
        /// </summary>
        public double Time
        {
            get
            {
                return _Out.KeyTime.TimeSpan.TotalMilliseconds;
            }
            set
            {
                _Out.KeyTime = KeyTime.FromTimeSpan( TimeSpan.FromMilliseconds( value ) );
            }
        }

        public event EventHandler Completed
        {
            add
            {
                _Storyboard.Completed += value;
            }
            remove
            {
                _Storyboard.Completed -= value;
            }
        }

        public MoveAnimation( object target, Object property )
        {
            var animation = CreateAnimationUsingKeyFrames();
            _In = CreateSplineKeyFrame();
            _In.KeyTime = KeyTime.FromTimeSpan( TimeSpan.FromMilliseconds( 0 ) );
            _Out = CreateSplineKeyFrame();
            _Out.KeyTime = KeyTime.FromTimeSpan( TimeSpan.FromMilliseconds( 500 ) );

            ( (IKeyFrameAnimation)animation ).KeyFrames.Add( _In );
            ( (IKeyFrameAnimation)animation ).KeyFrames.Add( _Out );

            // The property argument becomes a path parameter, and the Completed handler casts
            // PathParameters[0] back to DependencyProperty, so callers must pass a
            // DependencyProperty here.
            animation.SetValue( Storyboard.TargetPropertyProperty, new PropertyPath( property ) );
            animation.SetValue( Storyboard.TargetProperty, target );
            animation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

            _Storyboard.Children.Add( animation );
            _Storyboard.Completed += ( s, e ) =>
            {
                var dependencyObj = _Storyboard.Children[0].GetValue( Storyboard.TargetProperty ) as DependencyObject;
                var propertyPath = _Storyboard.Children[0].GetValue( Storyboard.TargetPropertyProperty ) as PropertyPath;
                // Writes _to as stored by the latest Move, which keeps the end position after
                // FillBehavior.Stop removes the animated value.
                dependencyObj.SetValue( (DependencyProperty)propertyPath.PathParameters[0], _to );
            };
        }

        private static AnimationTimeline CreateAnimationUsingKeyFrames()
        {
            T value = new T();
            // The check is made on a boxed default value, e.g. new T() for double is 0.0, so "is
            // double" picks the double animation.
            if ( value is double )
            {
                return new DoubleAnimationUsingKeyFrames();
            }
            else if ( value is Thickness )
            {
                return new ThicknessAnimationUsingKeyFrames();
            }
            return new DoubleAnimationUsingKeyFrames();
        }

        private static IKeyFrame CreateSplineKeyFrame()
        {
            T value = new T();
            if ( value is double )
            {
                // Control points (0.6,0.1) and (0.4,0.9) give a curve that starts slowly, speeds
                // up and slows down at the end.
                return new SplineDoubleKeyFrame()
                {
                    KeySpline = new KeySpline( 0.6, 0.1, 0.4, 0.9 )
                };
            }
            else if ( value is Thickness )
            {
                return new SplineThicknessKeyFrame()
                {
                    KeySpline = new KeySpline( 0.6, 0.1, 0.4, 0.9 )
                };
            }
            return new SplineDoubleKeyFrame()
            {
                KeySpline = new KeySpline( 0.6, 0.1, 0.4, 0.9 )
            };
        }

        T _to;
        public void Move( T from, T to )
        {
            // IKeyFrame.Value is typed as object, so from and to are boxed and must match the
            // keyframe class that T selected.
            _In.Value = from;
            _Out.Value = to;
            _to = to;
            _Storyboard.Begin();
        }
    }
}
