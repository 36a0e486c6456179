/// <summary>
/// Settable data: a category, a level, and a minimum and maximum quantity.
/// </summary>
public class RandomItem 
{
	public RandomItem()
	{
	}
	
	public string category { get; set; }
	
	public int level { get; set; }
	
	public int quantityMin { get; set; }
	
	public int quantityMax { get; set; }
}
