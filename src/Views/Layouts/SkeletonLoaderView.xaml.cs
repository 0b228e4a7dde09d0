/*
 * Pulses the view's opacity between 0.4 and 1.0 while it has a platform handler, starting a fade
 * loop when a handler attaches and stopping it by cancelling the shared token source when the
 * handler is removed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;

namespace TelviRia.Views.Layouts
{
    public partial class SkeletonLoaderView : ContentView
    {
        private CancellationTokenSource? _animationCts;

        public SkeletonLoaderView()
        {
            InitializeComponent();
        }

        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            if (Handler != null)
            {
                _animationCts = new CancellationTokenSource();
                // The loop is started without being awaited and runs until this token is
                // cancelled.
                _ = RunPulseAnimation(_animationCts.Token);
            }
            else
            {
                _animationCts?.Cancel();
                _animationCts = null;
            }
        }

        private async Task RunPulseAnimation(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                await this.FadeToAsync(0.4, 700, Easing.SinInOut);
                // The token is not passed to the fades, so a running fade always completes; this
                // check stops the loop after the fade-out.
                if (ct.IsCancellationRequested) break;
                await this.FadeToAsync(1.0, 700, Easing.SinInOut);
            }
        }
    }
}
