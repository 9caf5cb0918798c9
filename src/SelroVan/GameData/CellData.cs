/*
 * Models one grid cell at (i, j) with busy, shootable and jump-over flags. Each setter stores its
 * value and then reports it to an optional listener. Assigning an occupant sets the busy flag to
 * match. A cell marked alwaysBusy ignores every attempt to clear busy.
 */
namespace SelroVan.GameData
{
  public class CellData
  {
    // IListener interface implements listener that will be notified
    // when cell changes its state, for example becomes busy.
    public interface IListener
    {
      void SetBusy(bool busy);
      void SetShootable(bool shootable);
      void SetCanJumpOver(bool canJumpOver);
    }

    public int i;
    public int j;
    public bool alwaysBusy;
    public CellData[] neighbours;

    private bool _isBusy;
    public bool isBusy
    {
      get
      {
        return _isBusy;
      }
      set
      {
        // An always-busy cell refuses to become free, even when its occupant is cleared, and the
        // listener is not told.
        if (alwaysBusy && value == false)
        {
          return;
        }
        _isBusy = value;
        if (listener != null)
        {
          listener.SetBusy(_isBusy);
        }
      }
    }

    private bool _isShootable;
    public bool isShootable
    {
      get
      {
        return _isShootable;
      }
      set
      {
        _isShootable = value;
        if (listener != null)
        {
          listener.SetShootable(_isShootable);
        }
      }
    }

    private bool _canJumpOver;
    public bool canJumpOver
    {
      get
      {
        return _canJumpOver;
      }
      set
      {
        _canJumpOver = value;
        if (listener != null)
        {
          listener.SetCanJumpOver(_canJumpOver);
        }
      }
    }

    private ServerUnit _occupant;
    public ServerUnit occupant
    {
      get
      {
        return _occupant;
      }
      set
      {
        _occupant = value;
        // Null frees the cell unless alwaysBusy is set, and any unit marks it busy.
        isBusy = _occupant != null;
      }
    }

    public CellData.IListener listener;

    public override string ToString()
    {
      return "(" + i + " , " + j + ")";
    }

    public bool Equals(CellData obj)
    {
      if (obj == null)
      {
        return false;
      }
      // Cells compare by coordinates alone, so two separate objects at the same (i, j) are equal.
      return obj.i == i && obj.j == j;
    }
  }
}
