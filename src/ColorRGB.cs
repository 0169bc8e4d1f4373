/*
 * Parses a color string such as "rgb(255, 128, 0)" into three floats and a Vector3 of the same
 * unscaled values. The "rgb", "(" and ")" parts are stripped, and the rest is split on commas and
 * trimmed; fewer than three parts makes the constructor throw.
 */
using UnityEngine;
using System;

public class ColorRGB  {

	public float[] rgb;
public Vector3 colorVector;

	public ColorRGB(string color)
	{
		color=color.Replace("rgb","");
		color=color.Replace("(","");
		color=color.Replace(")","");
		
		rgb=new float[3];
		string[] RGB=color.Split(new[] { ',' });
		rgb[0]=float.Parse(RGB[0].Trim());
		rgb[1]=float.Parse(RGB[1].Trim());
		rgb[2]=float.Parse(RGB[2].Trim());


		colorVector=new Vector3(rgb[0],rgb[1],rgb[2]);
		
	}



}
