/*
 * Base for town screens. Init stores the TownManager, then fills the menu entries and town info
 * from the two abstract methods that subclasses supply. Show hands both to TownManager.SetupView.
 * SetupBackLink needs Init first, since it inserts into the list Init builds.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.Events;


public abstract class ATownView
{
    public TownManager.TownInfo townInfo;
    public List<SelectWindow.NameAndAction> NameAndActions { get; protected set; }
    public TownManager TownManager { get; private set; }

    public virtual void Init(TownManager townManager)
    {
        TownManager = townManager;
        NameAndActions = SetupNameAndActions();
        townInfo = SetupTownInfo();
    }

    public virtual void Fin()
    {

    }

    public void Show()
    {
        TownManager.SetupView(NameAndActions, townInfo);
    }

    public void Close()
    {

    }

    public void SetupBackLink()
    {
        // Index 0 puts the back entry first in the menu; each call adds another one.
        NameAndActions.Insert(0,
            new SelectWindow.NameAndAction
            {
                name = "戻る",
                unityAction = () =>
                {
                    TownManager.TransitionBack();
                }
            });
    }

    public abstract List<SelectWindow.NameAndAction> SetupNameAndActions();
    public abstract TownManager.TownInfo SetupTownInfo();
}
