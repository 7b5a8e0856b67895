using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of copies of a template, made as needed and parented like the template.
/// </summary>
public class PoolGameObjects<T> where T : Component
{
    T template;
    public List<T> items = new List<T>();

    public PoolGameObjects(T template)
    {
        this.template = template;
    }

    /// <summary>
    /// Item at index; copies of the template are added until it exists.
    /// </summary>
    public T getItem(int index)
    {
        while (items.Count <= index)
        {
            items.Add(Utils.duplicate(template.gameObject, template.transform.parent).GetComponent<T>());
        }
        return items[index];
    }

    public void hideAll()
    {
        items.ForEach(x => x.gameObject.SetActive(false));
    }
}
