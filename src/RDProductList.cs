/*
 * Holds a curated product list: its id, name, handle, ordered product ids and last modified time.
 * setFromReturnValue fills these fields from a server result and leaves isFreeCategory unchanged.
 * The copy constructor also copies isFreeCategory and gives the copy its own productIds array.
 * Neither path sets associatedProductListId.
 */
using System;

public class RDProductList
{
	public RDProductList () {}
	public RDProductList (RDProductList productList)
	{
		curatedProductListId = productList.curatedProductListId;
		name = productList.name;
		handle = productList.handle;

		// The source must have a non-null productIds array.
		productIds = new string[productList.productIds.Length];
		Array.Copy(productList.productIds, productIds, productList.productIds.Length);

		isFreeCategory = productList.isFreeCategory;
		lastModifiedTime = productList.lastModifiedTime;
	}

	public void setFromReturnValue(ReaderServerApiGetCuratedProductListDetailsReturnValueCuratedProductListDetails retVal)
	{
		curatedProductListId = retVal.curatedProductListId;
		name = retVal.name;
		handle = retVal.handle;
		productIds = retVal.productIds.ToArray();
		lastModifiedTime = retVal.lastModifiedTime;
	}

	// Notice data
	public string curatedProductListId;
	public string name;
	public string handle;
	public string[] productIds;	
	public DateTime lastModifiedTime;

	// Additional implementation specific data
	public string associatedProductListId;
	public bool isFreeCategory;
}
