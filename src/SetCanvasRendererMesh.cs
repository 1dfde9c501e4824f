/*
 * Component that copies an assigned mesh and material list into its required CanvasRenderer when
 * SetData is run from the context menu.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer))]
public class SetCanvasRendererMesh : MonoBehaviour
{

	public Mesh mesh;
	public List<Material> materials=new List<Material>();

	[ContextMenu("SetData")]
	public void SetData()
	{
		Debug.Log("Setting data");
		CanvasRenderer r=GetComponent<CanvasRenderer>();
		r.SetMesh(mesh);
		// The material count is set before the loop so that every index from zero to Count minus
		// one is valid for SetMaterial.
		r.materialCount=materials.Count;
		for(int i=0;i<materials.Count;i++)
		{
			r.SetMaterial(materials[i],i);
		}
	}
}
