/// <summary>
/// Holds a name fixed at construction and an active flag that starts false, changes only through
/// SetActive and is read through IsActive.
/// </summary>
class TrackedResource {
    private string _name;
    private bool _isActive;

    public TrackedResource(string name) {
        _name = name;
        this._isActive = false;
    }

    ~TrackedResource() {
        DestroyInternal();
    }

    private void DestroyInternal() {
    }

    public string name {
        get {
            return _name;
        }
    }

    public bool IsActive {
        get {
            return _isActive;
        }
    }

    public void SetActive(bool value) {
        _isActive = value;
    }
}
