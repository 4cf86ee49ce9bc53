using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Base of every media that a region shows: an element that holds the media's content. It is
    /// a Decorator, not a UserControl, because a control's own FontStyle property would hide the
    /// Models.FontStyle that the media name in their code. RenderMedia starts a timer of Duration
    /// seconds; when it ticks the media raises DurationElapsedEvent. The region places the media,
    /// so only the size is taken here.
    /// </summary>
    public class BaseMedia : Decorator
    {
        public delegate void DurationElapsedDelegate();
        public event DurationElapsedDelegate DurationElapsedEvent;

        private DispatcherTimer _timer;

        public double Duration { get; set; }

        public BaseMedia(double width, double height, double top, double left)
        {
            Width = width;
            Height = height;
        }

        public virtual void RenderMedia()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(Duration);
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        protected virtual void timer_Tick(object sender, EventArgs e)
        {
            if (_timer != null)
                _timer.Stop();
            DurationElapsedEvent?.Invoke();
        }

        public virtual void clear()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= timer_Tick;
                _timer = null;
            }
            DurationElapsedEvent = null;
        }
    }
}
