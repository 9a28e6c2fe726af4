/*
 * Sets up a dropped item from its data-table row and registers it with the current scene. When it
 * is removed, it announces the pickup, unregisters itself and returns its object to the scene's
 * pool. InitData must run before DestroyOwner, because _scene is only set there.
 */
using TelroDor;
using UnityEngine;

public class DropItem : MonoBehaviour
{
    public int Tid;
    public Vector3 StartPos;
    public float Count;

    public string ItemClass;

    public float value;

    private GameObject Node;
    protected TelroDor.Scene _scene;
    protected float radiusBase;
    // Start is called before the first frame update
    private void Start()
    {

    }

    public void InitData()
    {

        Node = GameObject.FindGameObjectWithTag("World");
        TBItemBase item = GameEntry.DataTable.GetDataTable<TBItemBase>().GetDataRow(Tid);
        ItemClass = item.UseEffect;
        gameObject.transform.position = StartPos;
        // Count comes from the row. For AddXP, value is multiplied by the bonus, so value 2 and
        // BonusValue "5" give 10. Otherwise the first '|' field is used, so "30|2" gives 30. An
        // empty bonus gives 0. int.Parse throws on text that is not an integer.
        if (item.UseEffect == "AddXP")
        {
            Count = value * int.Parse(item.BonusValue);
        }
        else if (item.BonusValue != "")
        {
            var bonusFields = item.BonusValue.Split('|');
            Count = int.Parse(bonusFields[0]);
        }
        else
        {
            Count = 0;
        }

        // The cast throws unless the current procedure is ProcedureMain.
        Game _game = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame();

        _scene = _game.GetScene();
        _scene.AddDropItem(this);

        if (Node == null)
        {
            Node = GameObject.FindGameObjectWithTag("World");

        }
        gameObject.transform.parent = Node.transform;

        gameObject.transform.position = StartPos;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
    /// <summary>
    /// The pickup event is fired while the item is still registered with the scene. The object then
    /// goes back to the pool entry keyed by Tid.
    /// </summary>
    public void DestroyOwner()
    {
        GameEntry.Event.Fire(this, MeetDropItemEventArgs.Create(true, this));
        _scene.RemoveDropItem(this);
        FollowTarget follow = gameObject.GetComponent<FollowTarget>();
        if (follow != null)
        {
            follow.enabled = false;
        }
        this.enabled = false;
        _scene.GetDropItem()[Tid].Recycle(gameObject);

    }
}
