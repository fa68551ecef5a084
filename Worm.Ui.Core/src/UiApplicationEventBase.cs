/*
 * Base for application event handlers: a subclass overrides only the hooks it needs, and each
 * instance attaches all eight virtual methods to UiApplicationEvent as soon as it is constructed.
 * UnloadEvents detaches the same set, and until it is called the instance keeps receiving events.
 */
namespace Worm.Ui.Core
{
  public class UiApplicationEventBase
  {
    public UiApplicationEventBase()
    {
      // Calling LoadEvents again on the same instance would add every handler a second time, and
      // each event would then reach it twice.
      LoadEvents();
    }

    public virtual void OnApplicationClosing(object sender, UiApplicationEventArgs args)
    {
    }

    public virtual void OnApplicationStarted(object sender, UiApplicationEventArgs args)
    {    
    }

    public virtual void OnFormClosing(object sender, UiApplicationEventArgs args)
    {    
    }

    public virtual void OnFormClosed(object sender, UiApplicationEventArgs args)
    {
    }

    public virtual void OnFormLoading(object sender, UiApplicationEventArgs args)
    {
    }

    public virtual void OnViewLoading(object sender, UiApplicationEventArgs args)
    {
    }

    public virtual void OnViewLoaded(object sender, UiApplicationEventArgs args)
    {
    }

    public virtual void OnFormLoaded(object sender, UiApplicationEventArgs args)
    {
    }

    public void LoadEvents()
    {
      UiApplicationEvent.ViewLoaded += OnViewLoaded;
      UiApplicationEvent.ViewLoading += OnViewLoading;
      UiApplicationEvent.FormLoaded += OnFormLoaded;
      UiApplicationEvent.FormLoading += OnFormLoading;
      UiApplicationEvent.FormClosed += OnFormClosed;
      UiApplicationEvent.FormClosing += OnFormClosing;
      UiApplicationEvent.ApplicationStarted += OnApplicationStarted;
      UiApplicationEvent.ApplicationClosing += OnApplicationClosing;
    }

    public void UnloadEvents()
    {
      // Removing a handler that is not attached has no effect, so repeated calls change nothing.
      UiApplicationEvent.ViewLoaded -= OnViewLoaded;
      UiApplicationEvent.ViewLoading -= OnViewLoading;
      UiApplicationEvent.FormLoaded -= OnFormLoaded;
      UiApplicationEvent.FormLoading -= OnFormLoading;
      UiApplicationEvent.FormClosed -= OnFormClosed;
      UiApplicationEvent.FormClosing -= OnFormClosing;
      UiApplicationEvent.ApplicationStarted -= OnApplicationStarted;
      UiApplicationEvent.ApplicationClosing -= OnApplicationClosing;
    }
  }
}
