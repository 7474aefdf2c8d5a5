/*
 * Builds the world for the current track, paint shop or menu. Level.Load picks a set of 2D edges,
 * wraps each one in a CollObject, and gathers the floor triangles of those edges into one vertex
 * buffer. Racing levels come from the twelve LevelData assets read by LoadContent, and they also
 * get a finish edge and four border edges that add no geometry. The paint shop and the menu use
 * fixed edge lists. Each CollObject maps its edge into 3D with Convert3D, precomputes its
 * direction, ray and length, and places fence, tree and grass transforms beside it. LoadContent
 * must run before Load is called with a racing index.
 */
using System.Collections.Generic;
using System.Linq;
using MonsterDataTypes;

using LevelEdge=MonsterDataTypes.LevelData.Edge;

using Vector2=Microsoft.Xna.Framework.Vector2;
using Vector3=Microsoft.Xna.Framework.Vector3;
using Ray=Microsoft.Xna.Framework.Ray;
using Matrix=Microsoft.Xna.Framework.Matrix;
using Plane=Microsoft.Xna.Framework.Plane;
using MathHelper=Microsoft.Xna.Framework.MathHelper;
using BoundingBox=Microsoft.Xna.Framework.BoundingBox;
using VertexPositionNormalTexture=Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture;
using VertexBuffer=Microsoft.Xna.Framework.Graphics.VertexBuffer;
using BufferUsage=Microsoft.Xna.Framework.Graphics.BufferUsage;
using MyMath=Melradex.MyMath;


namespace Melradex.Racing.Monster
{
/// <summary>
/// Static holder for the active level's collision edges, start position and floor vertex buffer.
/// Load replaces all of these at once.
/// </summary>
public class Level
{
	public const int NbLevels=12;
	
	/// <summary>
	/// Starts at -1, which is the same value as PaintShopIndex.
	/// </summary>
	static int currentIndex=-1;
	public static int CurrentIndex{get{return currentIndex;}}
	
	public static readonly int PaintShopIndex=-1;
	public static readonly int MenuIndex=-2;
	
	public static LevelData[] LevelsData=new LevelData[NbLevels];
	
	/// <summary>
	/// Only valid when currentIndex is between 0 and NbLevels-1. A negative index throws on the
	/// array, so Load reads it only on the racing branches.
	/// </summary>
	static LevelData currentData{get{return LevelsData[currentIndex];}}
	public static CollObject[] CollObjects;
	public static Vector2 StartPos;
	public static readonly Vector2 UVwhite=new Vector2(496.5f/512f,25/512f);
	public static CollObject EndPosCollObject;
	
	public static VertexBuffer VertexBuffer;
	public static int PrimitiveCount;
	
	public static List<Matrix> GarageTrees;

	
	public static void LoadContent()
	{
		// Asset names are zero-padded to two digits, so index 3 loads "Levels/L03".
		for(int i=0; i<NbLevels; i++)
			LevelsData[i]=MelradexGame.ContentManager.Load<LevelData>("Levels/L"+i.ToString("00"));
		
		GarageTrees=new List<Matrix>();
		int nbTrees=24;
		
		// Spaces the 24 garage trees evenly by fraction i/24 around the circle from
		// Utils.MoveInCircle, scaled by 20 on the X/Z ground plane. Each tree gets a random Y
		// rotation.
		for(int i=0; i<nbTrees; i++)
		{
			Vector2 v2=Utils.MoveInCircle(((float)i)/((float)nbTrees));
			GarageTrees.Add(
				EnvironmentObjects.defaultTransform*
				Matrix.CreateRotationY(MathHelper.TwoPi*Utils.RandomRatio)*
				Matrix.CreateTranslation(20*(Vector3.UnitX*v2.X+Vector3.UnitZ*v2.Y))
			);
		}
	}
	
	static List<LevelEdge> GarageEdges=new List<LevelEdge>
	{
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*(-1000),
			Vector2.UnitX*1000,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		)
	};
	
	/// <summary>
	/// Five consecutive asphalt segments covering x from -45 to 45, split at -30, -15, 15 and 30.
	/// </summary>
	static List<LevelEdge> MenuEdges=new List<LevelEdge>
	{
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*(-45),
			Vector2.UnitX*-30,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		),
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*(-30),
			Vector2.UnitX*-15,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		),
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*(-15),
			Vector2.UnitX*15,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		),
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*15,
			Vector2.UnitX*30,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		),
		new LevelEdge(
			LevelEdge.Type.Asphalt,
			Vector2.UnitX*30,
			Vector2.UnitX*45,
			-Vector2.UnitX, Vector2.UnitX, Vector2.UnitY
		)
	};
	
	public static void Load(int newIndex)
	{
		currentIndex=newIndex;
		
		bool IsRacingLevel=(currentIndex!=PaintShopIndex&&
			currentIndex!=MenuIndex);
		
		if(IsRacingLevel)
		{
			Environment.SetEndPos(currentData.EndPos);
			StartPos=currentData.StartPos;
			
			// The four extra slots hold the border edges that are added after the visible edges.
			CollObjects=new CollObject[currentData.Edges.Count+4];
			
			// The finish edge is a vertical segment that rises 8 units from EndPos.
			EndPosCollObject=new CollObject(new LevelEdge(LevelEdge.Type.Asphalt,
				currentData.EndPos,currentData.EndPos+Vector2.UnitY*8,
				-Vector2.UnitY,Vector2.UnitY,Vector2.UnitX),false);
		}
		else
		{
			CollObjects=new CollObject[
				(currentIndex==PaintShopIndex ? GarageEdges.Count :
				currentIndex==MenuIndex ? MenuEdges.Count :
				currentData.Edges.Count)
			];
			EndPosCollObject=null;
		}
		
		List<VertexPositionNormalTexture>vList=
			new List<VertexPositionNormalTexture>();
		
		int index=0;
		// The same ternary as the array size above, so the loop fills exactly the visible slots.
		// Each edge's floor vertices are appended to vList in edge order.
		foreach(LevelEdge e in (currentIndex==PaintShopIndex ? GarageEdges :
			currentIndex==MenuIndex ? MenuEdges :
			currentData.Edges))
		{
			CollObjects[index]=new CollObject(e,true);
			foreach(VertexPositionNormalTexture v in CollObjects[index].DisplayVertices)
				vList.Add(v);
			index++;
		}
		
		if(IsRacingLevel)
		{
			Vector2 outOfPicture=Vector2.UnitY*20;
			// A rectangle around the world, padded by 20 below and above. For example, WorldSize
			// (100,50) gives corners (0,-20), (100,-20), (100,70) and (0,70), walked in order so
			// that consecutive corners form the four edges.
			Vector2[] borders={
				Vector2.Zero-outOfPicture,
				Vector2.UnitX*currentData.WorldSize.X-outOfPicture,
				currentData.WorldSize+outOfPicture,
				Vector2.UnitY*currentData.WorldSize.Y+outOfPicture
			};
			CollObjects[index++]=new CollObject(new LevelEdge(
			LevelEdge.Type.Asphalt,
			borders[0],borders[1], -Vector2.UnitX, Vector2.UnitX, Vector2.UnitY),false);
			CollObjects[index++]=new CollObject(new LevelEdge(
			LevelEdge.Type.Asphalt,
			borders[1],borders[2], -Vector2.UnitY, Vector2.UnitY, Vector2.UnitX),false);
			CollObjects[index++]=new CollObject(new LevelEdge(
			LevelEdge.Type.Asphalt,
			borders[2],borders[3], Vector2.UnitX, -Vector2.UnitX, Vector2.UnitY),false);
			CollObjects[index++]=new CollObject(new LevelEdge(
			LevelEdge.Type.Asphalt,
			borders[3],borders[0], Vector2.UnitY, -Vector2.UnitY, Vector2.UnitX),false);
		}
		
		// AddFloorPart emits six vertices per quad, so the vertex count is always a multiple of
		// three.
		PrimitiveCount=vList.Count/3;
		// The previous level's buffer is disposed before it is replaced so its GPU memory is
		// released.
		if(VertexBuffer!=null) VertexBuffer.Dispose();
		VertexBuffer=new VertexBuffer(MelradexGame.Draw2D.Device,
			typeof(VertexPositionNormalTexture),vList.Count,
			BufferUsage.WriteOnly);
		VertexBuffer.SetData<VertexPositionNormalTexture>(vList.ToArray());
		
		// Runs last, after CollObjects and StartPos have been set for the new level.
		Car.Instance.Reset();
	}
}

/// <summary>
/// One collision edge of a level plus the scenery placed along it. Every field is fixed when the
/// object is constructed.
/// </summary>
public class CollObject
{
	public readonly Vector2 P0;
	public readonly Vector2 P1;
	public readonly Vector2 NormalP0;
	public readonly Vector2 NormalP1;
	public readonly Vector2 NormalEdge;
	public readonly Vector2 EdgeDirection;
	public readonly float Length;
	public readonly float Angle;
	public readonly BoundingBox FenceBox;
	public readonly BoundingBox BiggestBoundingBox;
	public readonly List<Matrix> FenceTransforms;
	public readonly List<Matrix> TreeTransforms;
	public readonly List<Matrix> GrassBigTransforms;
	public readonly List<Matrix> GrassSmallTransforms;
	public readonly LevelEdge.Type type;
	
	public Ray Ray;
	
	public static readonly float distanceRight=100;
	public static readonly float distanceLeft=21.712502f;
	public static readonly float realDistanceLeft=60;
	
	public float OffsetHeightTrackPaths=>0.4f;
	
	/// <summary>
	/// Rebuilt on every access, and it reads Car.Instance and RaceLogic.Instance. An edge whose
	/// normal has Y of 0 gets a single flat strip from depth -100 to 60. Any other edge gets a flat
	/// centre strip, a raised outer strip, and a ramp between them that climbs from 0 to
	/// OffsetHeightTrackPaths.
	/// </summary>
	public VertexPositionNormalTexture[]DisplayVertices
	{
		get
		{
			List<VertexPositionNormalTexture>list=new List<VertexPositionNormalTexture>();
			if(NormalEdge.Y==0)
				AddFloorPart(list,-distanceRight,realDistanceLeft,Vector2.Zero,new Vector2(1705/2560f,1705/2560f));
			else
			{
				// The width of the wheel paths follows the car. realDistRight is the wheel's
				// lateral position plus 0.8 of the wheel width, and realDistLeft sits 0.4 inward
				// of it.
				float scaleUp=Car.Instance.WheelWidth*1.6f;
				float offsetPath=0.4f;
				float realDistRight=Car.Instance.WheelLateralPos+scaleUp/2;
				float realDistLeft=realDistRight-offsetPath;
				AddFloorPart(list,realDistLeft,-realDistLeft,Vector2.Zero,new Vector2(1917.5f/2560f,1917.5f/2560f));
				AddFloorPart(list,realDistRight,
					RaceLogic.Instance.ShowingGarageOrPaintShop?1000:Level.CurrentIndex==Level.MenuIndex?distanceLeft:realDistanceLeft,
					Vector2.One*OffsetHeightTrackPaths,new Vector2(1705/2560f,1705/2560f));
				AddFloorPart(list,realDistLeft,realDistRight,Vector2.UnitY*OffsetHeightTrackPaths,new Vector2(1917.5f/2560f,1917.5f/2560f));
			}
			return list.ToArray();
		}
	}
	
	/// <summary>
	/// Builds one quad along the edge between two depths, given as offsets along Vector3.Left, with
	/// separate heights for the A and B sides. All four corners share one normal, flipped if needed
	/// so that it points upward.
	/// </summary>
	void AddFloorPart(List<VertexPositionNormalTexture>list,float distanceLeftA,float distanceLeftB,
		Vector2 offsetHeight,Vector2 UVy_A_B)
	{
		Vector2 UV_A=new Vector2(215/256f,UVy_A_B.X);
		Vector2 UV_B=new Vector2(215/256f,UVy_A_B.Y);
		
		Vector3 one=Convert3D(P1)+Vector3.Up*offsetHeight.X+
			Vector3.Left*distanceLeftA;
		Vector3 two=Convert3D(P0)+Vector3.Up*offsetHeight.X+
			Vector3.Left*distanceLeftA;
		Vector3 three=Convert3D(P0)+Vector3.Up*offsetHeight.Y+
			Vector3.Left*distanceLeftB;
		Vector3 four=Convert3D(P1)+Vector3.Up*offsetHeight.Y+
			Vector3.Left*distanceLeftB;
		
		Vector3 n=new Plane(one,two,three).Normal;
		if(n.Y<0)n*=-1;
		
		// When both depths have the same sign, the quad lies on one side of the edge, so it is
		// emitted a second time mirrored in X. The centre strip spans from -d to d and is emitted
		// once.
		for(int i=0; i<(System.Math.Sign(distanceLeftA)==System.Math.Sign(distanceLeftB)?2:1); i++)
		{
			Vector3 mod=new Vector3(i==0?1:-1,1,1);
			
			
			// On the mirrored copy of a far strip, shifting by (B-100) moves the B corners to
			// depth exactly distanceRight. For B=60, the corners move 40 further, from 60 to 100,
			// before mirroring.
			if(i==1&&distanceLeftB>=distanceLeft*(90f/100f)&&!RaceLogic.Instance.ShowingGarageOrPaintShop)
			{
				three+=Vector3.Right*(distanceLeftB-distanceRight);
				four+=Vector3.Right*(distanceLeftB-distanceRight);
			}
			
			VertexPositionNormalTexture v0=new VertexPositionNormalTexture(
				one*mod, n*mod, UV_A);
			VertexPositionNormalTexture v1=new VertexPositionNormalTexture(
				two*mod, n*mod, UV_A);
			VertexPositionNormalTexture v2=new VertexPositionNormalTexture(
				three*mod, n*mod, UV_B);
			VertexPositionNormalTexture v3=new VertexPositionNormalTexture(
				four*mod, n*mod, UV_B);
			
			VertexPositionNormalTexture[]vl={
				v0,v1,v2,
				v0,v2,v3
			};
			
			foreach(VertexPositionNormalTexture v in vl)
				list.Add(v);
		}
	}
	
	/// <summary>
	/// Maps 2D x to depth -Z and 2D y to height, which leaves the X axis as the sideways depth used
	/// by Vector3.Left offsets.
	/// </summary>
	public static Vector3 Convert3D(Vector2 v2){return Vector3.Forward*v2.X+Vector3.Up*v2.Y;}
	
	
	/// <summary>
	/// Scratch list shared by every instance. It is cleared before each bounding box is built from
	/// it.
	/// </summary>
	static List<Vector3> boxPoints=new List<Vector3>();
	
	public CollObject(LevelData.Edge edge, bool visibleEdge)
	{
		P0=edge.P0;
		P1=edge.P1;
		NormalP0=edge.NormalP0;
		NormalP1=edge.NormalP1;
		type=edge.type;
		// The normal is flipped so that its Y is never negative, which keeps Angle and the upward
		// offsets consistent.
		NormalEdge=edge.NormalEdge*(edge.NormalEdge.Y<0?-1:1);
		Ray=new Ray(Convert3D(P0),Vector3.Normalize(Convert3D(P1)-Convert3D(P0)));
		EdgeDirection=Vector2.Normalize(P1-P0);
		Length=Vector2.Distance(P0,P1);
		if(Length>111)
		{
			if(visibleEdge&&
				!RaceLogic.Instance.ShowingGarageOrPaintShop&&
				!Melradex.Menus3D.Menu3DManager.Instance.Active)
				Utils.BreakDebugger();
		}


		//FENCE
		
		FenceTransforms=new List<Matrix>();
		
		float fenceLength=Environment.FenceBox.Max.Z-
			Environment.FenceBox.Min.Z;
		// Fences are placed only on visible, non-vertical edges that are at least five fence
		// lengths long.
		if(visibleEdge&&Length>=5*fenceLength&&NormalEdge.Y!=0)
		{
			boxPoints.Clear();
			boxPoints.Add(Convert3D(P0)+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths);
			boxPoints.Add(boxPoints.Last()+Convert3D(NormalEdge)*Environment.FenceBox.Max.Y);
			boxPoints.Add(Convert3D(P1)+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths);
			boxPoints.Add(boxPoints.Last()+Convert3D(NormalEdge)*Environment.FenceBox.Max.Y);
			// Ice and snow edges extend the box below the path as well, along the negated normal.
			if(type==LevelEdge.Type.Ice||type==LevelEdge.Type.Snow)
			{
				boxPoints.Add(Convert3D(P0)+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths);
				boxPoints.Add(boxPoints.Last()-Convert3D(NormalEdge)*Environment.FenceBox.Max.Y);
				boxPoints.Add(Convert3D(P1)+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths);
				boxPoints.Add(boxPoints.Last()-Convert3D(NormalEdge)*Environment.FenceBox.Max.Y);
			}
			FenceBox=BoundingBox.CreateFromPoints(boxPoints);
			
			Angle=(float)MyMath.AngleRadBetweenVectors(NormalEdge,Vector2.UnitY);

			// Fences sit at the centres of whole fence-length slots, one row at distanceLeft and,
			// outside the menu, a second row at realDistanceLeft.
			int fenceCount=(int)(Length/fenceLength);
			for(int i=0; i<fenceCount; i++)
			{
				FenceTransforms.Add(
					EnvironmentObjects.defaultTransform*
					Matrix.CreateRotationX(Angle)*
					Matrix.CreateTranslation(Convert3D(P0+EdgeDirection*
						fenceLength*(((float)i)+0.5f))+Vector3.Left*distanceLeft+Vector3.Up*OffsetHeightTrackPaths));
				if(Level.CurrentIndex!=Level.MenuIndex)
				FenceTransforms.Add(
					EnvironmentObjects.defaultTransform*
					Matrix.CreateRotationX(Angle)*
					Matrix.CreateTranslation(Convert3D(P0+EdgeDirection*
						fenceLength*(((float)i)+0.5f))+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths));
			}
			
			float fenceRest=Length-fenceLength*fenceCount;
			// A leftover longer than half a fence gets one fence scaled to fit. For Length 23 and
			// fenceLength 4, there are 5 full fences and a rest of 3, so a 0.75-scaled fence is
			// centred between P0+20·dir and P1. A rest of 1 adds nothing.
			if(fenceRest/fenceLength>0.5f)
			{
				Vector2 row=P0+EdgeDirection*fenceLength*fenceCount;
				FenceTransforms.Add(
					EnvironmentObjects.defaultTransform*
					Matrix.CreateScale(1,1,fenceRest/fenceLength)*
					Matrix.CreateRotationX(Angle)*
					Matrix.CreateTranslation(Convert3D((row+P1)/2)
						+Vector3.Left*distanceLeft+Vector3.Up*OffsetHeightTrackPaths));
				if(Level.CurrentIndex!=Level.MenuIndex)
				FenceTransforms.Add(
					EnvironmentObjects.defaultTransform*
					Matrix.CreateScale(1,1,fenceRest/fenceLength)*
					Matrix.CreateRotationX(Angle)*
					Matrix.CreateTranslation(Convert3D((row+P1)/2)
						+Vector3.Left*realDistanceLeft+Vector3.Up*OffsetHeightTrackPaths));
			}
		}


		//BIG TREES
		
		TreeTransforms=new List<Matrix>();
		
		if(visibleEdge&&edge.type!=LevelEdge.Type.Ice&&edge.type!=LevelEdge.Type.Snow&&
			NormalEdge.Y!=0)
		{
			boxPoints.Clear();
			// treeSize is the geometric mean of the tree footprint's depth and width. It is used both to
			// widen the box and as the spacing between trees.
			float treeHeight=Environment.TreeBox.Max.Y;
			float treeSize=(float)System.Math.Sqrt(
				(Environment.TreeBox.Max.Z-Environment.TreeBox.Min.Z)*
				(Environment.TreeBox.Max.X-Environment.TreeBox.Min.X));
			Vector3 L=Convert3D(P0)+Vector3.Up*OffsetHeightTrackPaths;
			Vector3 R=Convert3D(P1)+Vector3.Up*OffsetHeightTrackPaths;
			boxPoints.Add(L);
			boxPoints.Add(L+Vector3.Left*distanceLeft);
			boxPoints.Add(L+Vector3.Left*(distanceLeft+treeSize)+Vector3.Up*treeHeight);
			boxPoints.Add(R);
			boxPoints.Add(R+Vector3.Left*distanceLeft);
			boxPoints.Add(R+Vector3.Left*(distanceLeft+treeSize)+Vector3.Up*treeHeight);
			BiggestBoundingBox=BoundingBox.CreateFromPoints(boxPoints);
			// Trees are spaced at 0.8 of their footprint, so neighbouring trees overlap slightly.
			treeSize*=0.8f;
			int treeCount=(int)(Length/treeSize);
			for(int i=0; i<treeCount; i++)
			{
				TreeTransforms.Add(EnvironmentObjects.defaultTransform*
					Matrix.CreateRotationY(MathHelper.TwoPi*Utils.RandomRatio)*
					Matrix.CreateTranslation(
						Convert3D(P0+EdgeDirection*treeSize*(((float)i)+0.5f))+
						Vector3.Left*distanceLeft*(TreeCount++%2==0?0.75f:0.85f)+
						Vector3.Up*OffsetHeightTrackPaths)
				);
			}

			// A short edge that fits no tree still gets one tree at its midpoint, but only when
			// the normal's X is not negative.
			if(treeCount==0&&NormalEdge.X>=0)
			    TreeTransforms.Add(EnvironmentObjects.defaultTransform*
					Matrix.CreateRotationY(MathHelper.TwoPi*Utils.RandomRatio)*
					Matrix.CreateTranslation(
						(L+R)/2+
						Vector3.Left*distanceLeft*0.75f)
				);
		}

		
		//GRASS

		GrassBigTransforms=new List<Matrix>();
		GrassSmallTransforms=new List<Matrix>();

		
		float grassLengthSmall=Environment.GrassSmallBox.Max.Z-
			Environment.GrassSmallBox.Min.Z;
		// Edges shorter than the small grass model use the small model, and all others use the big
		// one.
		bool isSmall=Length<grassLengthSmall;
		
		float grassLength=isSmall?
			grassLengthSmall:Environment.GrassBigBox.Max.Z-
			Environment.GrassBigBox.Min.Z;

			
		grassLength*=0.65f;

		int grassCount=(int)(Length/((1)*grassLength))+1;
		
		grassCount=2;
			
		
		if(visibleEdge&&NormalEdge.Y!=0)
		{
			Angle=(float)MyMath.AngleRadBetweenVectors(NormalEdge,Vector2.UnitY);
		
			
			Vector3 L=Convert3D(P0)+Vector3.Up*OffsetHeightTrackPaths;
			Vector3 R=Convert3D(P1)+Vector3.Up*OffsetHeightTrackPaths;
			
			for(int i=0; i<grassCount; i++)
			{
				// The patches sit at 1/3 and 2/3 of the way along the edge. Each is stretched in Z
				// to Length/2/grassLength. For example, Length 12 with grassLength 6.5 gives a
				// scale of about 0.92.
				Matrix matrix=
					EnvironmentObjects.defaultTransform*
					Matrix.CreateScale(1,1,Length/((float)grassCount)/grassLength)*
					Matrix.CreateRotationX(Angle)*
					Matrix.CreateTranslation(Vector3.Lerp(L,R,((float)(i+1))/(grassCount+1)));
					
				if(isSmall)
					GrassSmallTransforms.Add(
						matrix*Matrix.CreateTranslation(Vector3.Left*distanceLeft*0.7f));
				else
					GrassBigTransforms.Add(
						matrix*Matrix.CreateTranslation(Vector3.Left*distanceLeft*0.7f));
			}
		}
		
	}
	
	/// <summary>
	/// Running counter that alternates tree depths. It is shared by all CollObjects.
	/// </summary>
	static int TreeCount=0;
}
}
