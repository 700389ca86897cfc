/*
 * Runs a BounceEngine from a 16 ms dispatcher timer and draws it onto a Skia canvas. Each tick
 * measures the elapsed time, steps the engine, reports changes in its jammed state, then asks for
 * a repaint. Paint requests are merged through flags, so at most one invalidate is pending. A tick
 * that arrives during a draw only marks the view dirty. The first paint with a real size sets the
 * engine's viewport and restarts it. Later size changes only update the viewport.
 */
using Bounce.Core;
using Microsoft.Maui.Dispatching;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Bounce.Views
{
    public sealed class BounceView : SKCanvasView, IDisposable
    {
        private readonly BounceEngine _engine;
        private IDispatcherTimer? _timer;
        private bool _isRunning;
        private bool _disposed;

        /// <summary>
        /// This is the timestamp of the previous tick. Start resets it so that stopped time is not
        /// counted as one long step.
        /// </summary>
        private DateTime _lastFrame = DateTime.UtcNow;
        /// <summary>
        /// Set when InvalidateSurface has been called and cleared when the paint begins, so
        /// repeated requests cannot queue extra invalidates.
        /// </summary>
        private bool _paintQueued;
        private bool _isPainting;
        private bool _needsPaint;
        /// <summary>
        /// Both stay zero until the first paint, which is how that paint is recognised as the
        /// first.
        /// </summary>
        private int _lastW, _lastH;

        public BounceView(BounceEngine engine)
        {
            _engine = engine;
            IgnorePixelScaling = false;
            PaintSurface += OnPaintSurface;
            SizeChanged += OnSizeChanged;
        }

        public bool WhiteBackground { get; set; } = false;
        public BounceEngine Engine => _engine;

        public event Action<bool>? JammedChanged;
        /// <summary>
        /// Holds the jammed state last sent to JammedChanged listeners.
        /// </summary>
        private bool _wasJammed;

        /// <summary>Start the physics timer. Safe to call multiple times.</summary>
        public void Start()
        {
            // Returns early if the view is already running or disposed, so a second call cannot
            // create a second timer.
            if (_isRunning || _disposed) return;
            _isRunning = true;
            _lastFrame = DateTime.UtcNow;
            _needsPaint = true;

            _timer = Dispatcher.CreateTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(16);
            _timer.Tick += OnTimerTick;
            _timer.Start();

            RequestPaint();
        }

        /// <summary>Stop and release the timer.</summary>
        public void Stop()
        {
            _isRunning = false;
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerTick;
                _timer = null;
            }
        }

        /// <summary>Permanently release all resources.</summary>
        public new void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            Stop();
            // The handlers are removed so that later size or paint events do nothing to the
            // engine. A second call returns early at the guard above.
            PaintSurface -= OnPaintSurface;
            SizeChanged -= OnSizeChanged;
        }

        public void RequestRedraw()
        {
            _needsPaint = true;
            RequestPaint();
        }

        // ----------------------------------------------------------
        private void OnSizeChanged(object? sender, EventArgs e)
        {
            // Handled by PaintSurface call; just mark dirty.
            _needsPaint = true;
            if (!_isPainting) RequestPaint();
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
            if (!_isRunning || _disposed) return;

            if (_isPainting)
            {
                // Back-pressure: keep latest work queued until the current
                // draw completes; don't stack another physics step now.
                _needsPaint = true;
                return;
            }

            var now = DateTime.UtcNow;
            float dt = (float)(now - _lastFrame).TotalSeconds;
            _lastFrame = now;
            // Cap dt to avoid huge jumps after resume.
            if (dt > 0.08f) dt = 0.08f;

            bool wasJammed = _engine.IsJammed;
            _engine.Update(dt);

            // Fires when Update flipped the state, or when the state differs from the last one
            // reported, such as an engine already jammed on the first tick.
            if (_engine.IsJammed != wasJammed || _engine.IsJammed != _wasJammed)
            {
                _wasJammed = _engine.IsJammed;
                JammedChanged?.Invoke(_engine.IsJammed);
            }

            // Always repaint after stepping physics.
            _needsPaint = true;
            RequestPaint();
        }

        private void RequestPaint()
        {
            // Nothing happens unless something is dirty and no paint is queued or running.
            if (!_needsPaint || _paintQueued || _isPainting || _disposed) return;
            _paintQueued = true;
            InvalidateSurface();
        }

        private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
        {
            // Cleared before drawing so that requests made after this paint can queue another one.
            _paintQueued = false;
            _needsPaint = false;

            if (_disposed) return;
            _isPainting = true;
            try
            {
                var info = e.Info;
                if (info.Width != _lastW || info.Height != _lastH)
                {
                    bool first = (_lastW == 0);
                    _lastW = info.Width;
                    _lastH = info.Height;
                    _engine.SetViewport(info.Width, info.Height);
                    if (first) _engine.Restart();
                }

                BounceRenderer.Draw(e.Surface.Canvas, _engine, WhiteBackground);
            }
            finally
            {
                // Resetting in finally keeps a throw from Draw from leaving _isPainting set, which
                // would block every later tick and repaint.
                _isPainting = false;
            }
        }
    }
}
