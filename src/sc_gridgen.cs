/*
 * Lays a qx by qz grid of detector prefabs over several frames, then merges the true cells of
 * refs_b into rectangular area objects and can record which areas touch. Update spawns up to
 * stepmax+1 columns per frame through the shared cursor cx; once all columns exist it counts
 * frames and calls group_by_line once. That method scans refs_b column by column, grows each
 * rectangle greedily and clears the cells it covers. If dolink is set, Update then fills each
 * IA_area's neighbour slots with side, offset and overlap length, and sets linked so this pass
 * runs once.
 */
using UnityEngine;

[System.Serializable]
public class sc_gridgen : MonoBehaviour {
	
	/// <summary>
	/// Cell size along x and z in world units; detectors are spaced tx and tz apart, and area sizes
	/// are multiples of these.
	/// </summary>
	public float tx=1;
	public float tz=1;
	
	/// <summary>
	/// Cell counts per axis; refs_b and the detector ids use the flat index from valor_t, so both
	/// counts must stay fixed after Start.
	/// </summary>
	public int qx=10;
	public int qz=10;
	
	public Transform fab;
	
	public Transform pivot;
	public Transform pivot2;
	public Transform pivotfab;
	
	public Transform member_fab;
	
	/// <summary>
	/// Cursor shared by Update and group_by_line; cx persists across frames so spawning resumes
	/// where the last frame stopped, and group_by_line leaves it at qx so spawning does not
	/// restart.
	/// </summary>
	public int cx;
	public int cz;
	
	/// <summary>
	/// step counts the columns spawned this frame; the loop breaks once it exceeds stepmax, so a
	/// stepmax of 10 allows 11 columns per frame.
	/// </summary>
	public int step;
	public int stepmax=10;
	
	/// <summary>
	/// One flag per cell, indexed by valor_t; it starts with one entry and Start pushes qx*qz-1
	/// more, giving 100 entries for a 10 by 10 grid.
	/// </summary>
	public UnityScript.Lang.Array refs_b=new UnityScript.Lang.Array(new object[] {false});
	
	public int framecont;
	
	public bool gerou;
	
	public Transform areafab;
	
	public UnityScript.Lang.Array final_area=new UnityScript.Lang.Array();
	
	public bool dolink;
	public bool linked;
	
	/// <summary>
	/// Creates the pivot that parents every detector and area, named after this object plus _P.
	/// </summary>
	public virtual void Start() {
		pivot=Instantiate(pivotfab,transform.position,transform.rotation) as Transform;
		pivot.name=this.name+"_P";

		for(int i=0; i<((qx*qz)-1); i++){
			refs_b.Push(false);
		}
	}
	
	/// <summary>
	/// Flattens a cell to its refs_b index: with qz 10, cell (2,3) maps to 23; Update uses the same
	/// formula for each detector's id.
	/// </summary>
	public virtual int valor_t(int x, int z){
		return ((x*qz)+z);
	}
	
	/// <summary>
	/// Greedy rectangle cover: for each true cell, scanning x then z, grows a box of stepx+1 by
	/// stepz+1 cells, spawns an area for it and clears its cells so later scans skip them.
	/// </summary>
	public virtual void group_by_line(){
		int stepx;
		int stepz;
		int i;
		int k;
		Transform clon_area=null;
		
		cx=0;
        while (cx < qx)
        {
            cz = 0;
			while (cz < qz){
			if((bool)refs_b[valor_t(cx,cz)]){
			stepx=0;
			stepz=0;
			 int a;
				int xref;
				xref = 0;
				int boxrefvolt = 1;
				// Each pass tries to add one column along x, only if every cell of that column
				// across the current z span is true, then one row along z across the possibly
				// widened x span; it repeats while either grew.
				while(boxrefvolt==1){
				boxrefvolt=0;
				if(cx+stepx+1 < qx){
					xref=0;
					for(a=0;a<=stepz;a++){
						if((bool)refs_b[valor_t(cx+stepx+1,cz+a)])xref++;
					}
					
					if(xref==stepz+1){
					stepx++;
					boxrefvolt=1;				
					}
				}
				
				if(cz+stepz+1 < qz){
					xref=0;
					for(a=0;a<=stepx;a++){
						if((bool)refs_b[valor_t(cx+a,cz+stepz+1)])xref++;
					}
					if(xref==stepx+1){
					stepz++;
					boxrefvolt=1;				
					}					
				}
				
				// Growth stops once one side exceeds twice the other, with 0.2 added so a zero
				// step cannot divide by zero; the check follows growth, so a lone cell with a true
				// right neighbour but no full next row gets stepx 1, stepz 0, and 1.2/0.2=6 ends
				// the box at 2 by 1.
				if(stepx>=0 && stepz>=0){
					if((stepz+0.2f)/(stepx+0.2f)>2)boxrefvolt=0;
					
					if((stepx+0.2f)/(stepz+0.2f)>2)boxrefvolt=0;
						
				}
			
			}	
			
			 
				clon_area=Instantiate(areafab) as Transform;
				final_area.Push(clon_area);
				clon_area.gameObject.name="Final_area"+cx+"-"+cz;
				clon_area.parent=pivot;
				
				
				Vector3 area_pos=clon_area.position;
				area_pos.y=transform.position.y;
				// Centres the area over its cells: detectors sit at the origin plus tx*cx, so cx
				// 2, stepx 1, tx 1 puts the centre 2.5 units along x, midway between columns 2 and
				// 3.
				area_pos.x = transform.position.x+cx*tx+stepx*tx/2;
				area_pos.z = transform.position.z+cz*tz+stepz*tz/2;
				clon_area.position=area_pos;
				Vector3 area_scale=clon_area.localScale;
				area_scale.x = tx*(stepx+1);
				area_scale.z = tz*(stepz+1);
				clon_area.localScale=area_scale;
				
				// Stores the box in grid units (start cell and extra cells per axis); the linking
				// pass in Update compares these values to find touching areas.
				clon_area.GetComponent<IA_area>().px=cx;
				clon_area.GetComponent<IA_area>().pz=cz;
				clon_area.GetComponent<IA_area>().stx=stepx;
				clon_area.GetComponent<IA_area>().stz=stepz;
				
				for(i=cx; i<=cx+stepx; i++){
				for(k=cz; k<=cz+stepz; k++){
					refs_b[valor_t(i,k)]=false;
				}}
				
			}
			
			cz+=1;
			}
			
			
		 cx++;
		 }

	}
	
	// Update is called once per frame
	
	public virtual void Update() {
		
		int att;
		int b;
		Transform A;	
		Transform B;	
		step=0;
		while(cx<qx){
			cz=0;
			while(cz<qz){
				// Places each detector at this object's position offset by whole cells, parents it
				// to the pivot and gives it an id equal to valor_t(cx,cz).
				Transform det_f= Instantiate(fab, new Vector3(transform.position.x+tx*cx,transform.position.y, transform.position.z+tz*cz), transform.rotation) as Transform;			
				
				det_f.GetComponent<sc_griddetect>().origin=transform;
				det_f.GetComponent<sc_griddetect>().id=(cx*qz)+cz;

				
				det_f.parent=pivot;
				det_f.gameObject.name=transform.name+"_det_"+cx+"_"+cz;
				Vector3 det_scale=det_f.localScale;
				det_scale.x=tx;
				det_scale.z=tz;
				det_f.localScale = det_scale;
				cz++;
			}
			cx++;	
		
			step++;
			if(step>stepmax){
			break;}			
		}
		
		// Grouping waits until every column exists and then runs on the 16th such frame, because
		// framecont must exceed 15; gerou then keeps it from running again.
		if(cx>=qx && !gerou){
			framecont++;
		
			if(framecont>15){
				group_by_line();
				gerou=true;
			}
		}
		
		// Each ordered pair is tested, so A and B each record the link from their own side.
		if(gerou && !linked && dolink){
			for(att=0; att<final_area.length; att++){
				A=final_area[att] as Transform;

				for(b=0; b<final_area.length; b++){
					B=final_area[b] as Transform;

					// nexts is the count of filled neighbour slots; once it reaches next.Length, A
					// records no more neighbours.
					if(A!=B && A.GetComponent<IA_area>().nexts<A.GetComponent<IA_area>().next.Length){

						//comparando horizontal direita
						if(  A.GetComponent<IA_area>().px+A.GetComponent<IA_area>().stx+1 ==   B.GetComponent<IA_area>().px
							&& A.GetComponent<IA_area>().pz<=   B.GetComponent<IA_area>().pz+B.GetComponent<IA_area>().stz
							&& A.GetComponent<IA_area>().pz+A.GetComponent<IA_area>().stz>=   B.GetComponent<IA_area>().pz){
								// B starts in the column right after A ends and their z ranges
								// overlap, giving side 0; next_st is where the overlap begins
								// relative to A's first row, clamped to 0, and next_siz is its
								// length clipped to A's end: A rows 2..5 and B rows 4..8 give st 2
								// and siz 5, clipped to 2, i.e. rows 4 and 5.
								A.GetComponent<IA_area>().next[A.GetComponent<IA_area>().nexts]=B;
								A.GetComponent<IA_area>().next_dir[A.GetComponent<IA_area>().nexts]=0;
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().pz-A.GetComponent<IA_area>().pz;
		
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]<0)
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=0;
							
								
								
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().pz+B.GetComponent<IA_area>().stz-A.GetComponent<IA_area>().pz+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
								
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]+A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]>A.GetComponent<IA_area>().stz+1)
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=A.GetComponent<IA_area>().stz+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
		
								
								// Converts offset and length from cells to world units along z.
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]*=tz;
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]*=tz;
							
							A.GetComponent<IA_area>().nexts=A.GetComponent<IA_area>().nexts+1;
						}
						
						//comparando horizontal esquerda
						if( A.GetComponent<IA_area>().px-1 ==   B.GetComponent<IA_area>().px+B.GetComponent<IA_area>().stx
							&& A.GetComponent<IA_area>().pz<=   B.GetComponent<IA_area>().pz+B.GetComponent<IA_area>().stz
							&& A.GetComponent<IA_area>().pz+A.GetComponent<IA_area>().stz>=   B.GetComponent<IA_area>().pz){
								// Same as side 0, but B ends in the column just before A starts;
								// side 1.
								A.GetComponent<IA_area>().next[A.GetComponent<IA_area>().nexts]=B;
								A.GetComponent<IA_area>().next_dir[A.GetComponent<IA_area>().nexts]=1;
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().pz-A.GetComponent<IA_area>().pz;
		
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]<0)
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=0;
							
								
								
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().pz+B.GetComponent<IA_area>().stz-A.GetComponent<IA_area>().pz+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
								
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]+A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]>A.GetComponent<IA_area>().stz+1)
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=A.GetComponent<IA_area>().stz+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
		
								
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]*=tz;
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]*=tz;
							
							A.GetComponent<IA_area>().nexts=A.GetComponent<IA_area>().nexts+1;
						}
						
						
						//comparando vertical ou horizontal para baixo
						if( A.GetComponent<IA_area>().pz+A.GetComponent<IA_area>().stz+1 ==   B.GetComponent<IA_area>().pz
							&& A.GetComponent<IA_area>().px<=   B.GetComponent<IA_area>().px+B.GetComponent<IA_area>().stx
							&& A.GetComponent<IA_area>().px+A.GetComponent<IA_area>().stx>=   B.GetComponent<IA_area>().px){
								// B starts in the row right after A ends along z and the x ranges
								// overlap, so offset and length are measured along x and clipped
								// to A's width; side 2.
								A.GetComponent<IA_area>().next[A.GetComponent<IA_area>().nexts]=B;
								A.GetComponent<IA_area>().next_dir[A.GetComponent<IA_area>().nexts]=2;
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().px-A.GetComponent<IA_area>().px;
								
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]<0)
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=0;
		
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().px+B.GetComponent<IA_area>().stx-A.GetComponent<IA_area>().px+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
								
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]+A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]>A.GetComponent<IA_area>().stx+1)
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=A.GetComponent<IA_area>().stx+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
		
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]*=tx;
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]*=tx;
								
							A.GetComponent<IA_area>().nexts=A.GetComponent<IA_area>().nexts+1;
						}
						//comparando vertical para cima
						if( A.GetComponent<IA_area>().pz-1 ==   B.GetComponent<IA_area>().pz+B.GetComponent<IA_area>().stz
							&& A.GetComponent<IA_area>().px<=   B.GetComponent<IA_area>().px+B.GetComponent<IA_area>().stx
							&& A.GetComponent<IA_area>().px+A.GetComponent<IA_area>().stx>=   B.GetComponent<IA_area>().px){
								// B ends in the row just before A starts along z; side 3.
								A.GetComponent<IA_area>().next[A.GetComponent<IA_area>().nexts]=B;
								A.GetComponent<IA_area>().next_dir[A.GetComponent<IA_area>().nexts]=3;
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().px-A.GetComponent<IA_area>().px;
		
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]<0)
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]=0;
								
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=B.GetComponent<IA_area>().px+B.GetComponent<IA_area>().stx-A.GetComponent<IA_area>().px+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
								
								if(A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]+A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]>A.GetComponent<IA_area>().stx+1)
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]=A.GetComponent<IA_area>().stx+1-A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts];
		
								A.GetComponent<IA_area>().next_st[A.GetComponent<IA_area>().nexts]*=tx;
								A.GetComponent<IA_area>().next_siz[A.GetComponent<IA_area>().nexts]*=tx;
								
							A.GetComponent<IA_area>().nexts=A.GetComponent<IA_area>().nexts+1;
						}
					}
				}
			}
			// Keeps the pairwise pass from repeating on later frames.
			linked=true;
		}
		
	}
	
	public virtual void Main () { }
}
