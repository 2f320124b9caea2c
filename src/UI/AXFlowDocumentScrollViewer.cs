/*
 * Lets text be selected only after the left button is held for one second without moving: the
 * press starts a timer, moving or leaving cancels it, and the tick turns selection on with an
 * I-beam cursor. The release after such a tick is marked handled, and wheel scrolling is
 * swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PeldeVia.UI
{
  /// <summary>
  /// 一定時間クリックし続けた場合のみ選択状態になるFlowDocumentScrollViewer
  /// </summary>
  public class AXFlowDocumentScrollViewer : FlowDocumentScrollViewer
  {
    private bool isSelected;
    /// <summary>
    /// Created on the first press and reused; its one-second tick is what enables selection.
    /// </summary>
    private DispatcherTimer timer;

    /// <summary>コンストラクタ</summary>
    public AXFlowDocumentScrollViewer()
    {
      
      this.IsSelectionEnabled = false;
    }
    
    private void timer_Tick(object sender, EventArgs e)
    {
      this.IsSelectionEnabled = true;
      this.Cursor = Cursors.IBeam;
      this.isSelected = true;
    }
    /// <summary>Clickの初期化</summary>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      if (this.timer == null)
      {
        this.timer = new DispatcherTimer();
        this.timer.Interval = TimeSpan.FromSeconds(1);
        this.timer.Tick += new EventHandler(this.timer_Tick);
      }
      // Each press starts with selection off, so only a new long press turns it on again.
      this.IsSelectionEnabled = false;
      this.Cursor = Cursors.Arrow;
      this.timer.Start();
      base.OnPreviewMouseLeftButtonDown(e);
    }
    
    /// <summary>マウスを移動させたら、選択しているかどうかに応じて判断するようにする</summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Once selection is on, moves are marked handled after the base handling has run; otherwise
      // a move before the tick cancels the pending long press.
      if (this.IsSelectionEnabled)
      {
        e.Handled = true;
        return;
      }
      if (this.timer != null)
      {
        this.timer.Stop();
        this.isSelected = false;
      }
    }
    /// <summary>マウスが離れたら、選択待ちを解除する</summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      if (this.timer != null)
      {
        this.timer.Stop();
        this.isSelected = false;
      }
      base.OnMouseLeave(e);
    }
    
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
      // isSelected is true only when the tick fired during this press, so the release of a normal
      // click passes through unhandled.
      if (this.isSelected)
      {
        e.Handled = true;
      }
      this.isSelected = false;
      if (this.timer != null)
      {
        this.timer.Stop();
      }
      base.OnPreviewMouseUp(e);
    }
    /// <summary>マウスのホイールによるスクロールを無効化</summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      // スクロールを無効にするため、親のメソッドを呼ばない
    }
  }
}
