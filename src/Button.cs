/// <summary>
/// Config record for a button: id, position, normal and pressed images, and an action string.
/// </summary>
public class Button {
	
	public  string id;
	public  string position;	
	public string normal_image;
	public string pressed_image;
	public  string action;
}
