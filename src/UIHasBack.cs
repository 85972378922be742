/*
 * Base class for screens that react to the Android back key through an overridden CallBack.
 */
using UnityEngine;

public class UIHasBack : HasFiber
{
    public virtual void CallBack()
    {
        D.Assert(false, "TODO");
    }

    void Start()
    {
    }

    void Update()
    {
        UpdateFiber();
    }
}
