/*
 * Keeps a list of bought pack ids stored in lower case, so Add and Contains compare ids regardless
 * of case. Duplicates are kept and counted, and GetElement returns the lowered form.
 */
using System.Collections.Generic;

public class BoughtPacksManager
{
    private List<string> boughtPackIds = new List<string>();

    public BoughtPacksManager() 
	{
        
    }

    public void Add(string packId)
    {
        boughtPackIds.Add(packId.ToLower());
    }

    public bool Contains(string packId)
    {
        return boughtPackIds.Contains(packId.ToLower());
    }

    public void Clear()
    {
        boughtPackIds.Clear();
    }

    public int Count()
    {
        return boughtPackIds.Count;
    }

    public string GetElement(int index)
    {
        return boughtPackIds[index];
    }

}
