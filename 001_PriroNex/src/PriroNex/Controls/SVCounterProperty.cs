/*
 * Wraps an SVCounter as a property object. TextAligment, DataText and MaxSize read and write
 * straight through to the counter, and a DataText change reported by the counter is passed on as a
 * refresh. The subscription made in the constructor is undone in Dispose, which also clears the
 * counter reference, so the properties are not usable afterwards.
 */
using System;

namespace PriroNex;

public class SVCounterProperty : SVProperty
{
    private SVCounter _SVCounter;

    public SVCounterProperty(SVCounter SVCounter)
      : base(SVCounter)
    {
      this._SVCounter = SVCounter;
      // Listens for the counter's PropertyChanged event; Dispose removes this same handler, so
      // each instance should be disposed once it is no longer needed.
      ThreadedWeakEventManager.AddHandler<SVCounter, System.ComponentModel.PropertyChangedEventArgs>(this, SVCounter, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(this.SVCounter_PropertyChanged));
    }

    public override void Dispose()
    {
      // Removal has to use the stored counter, which is why it runs before the field is cleared on
      // the next line.
      ThreadedWeakEventManager.RemoveHandler<SVCounter, System.ComponentModel.PropertyChangedEventArgs>(this, this._SVCounter, "PropertyChanged", new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(this.SVCounter_PropertyChanged));
      this._SVCounter = null;
      base.Dispose();
    }

    private void SVCounter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only DataText changes cause a refresh; changes to the other counter properties are ignored
      // here.
      if (!(e.PropertyName == "DataText"))
        return;
      this.OnRefreshProperty(this, new EventArgs());
    }

    public Alignment TextAligment
    {
      get => this._SVCounter.TextAlignment;
      set => this._SVCounter.TextAlignment = value;
    }

    public string DataText
    {
      get => this._SVCounter.DataText;
      set => this._SVCounter.DataText = value;
    }

    public bool MaxSize
    {
      get => this._SVCounter.MaxSize;
      set => this._SVCounter.MaxSize = value;
    }
}
