using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
  internal class UniqueEdgeRenderer {
    List<DrawnEdge> DrawnEdges;

    public UniqueEdgeRenderer() {
      DrawnEdges=new List<DrawnEdge>();
    }

    public int DrawnEdgeCount { get { return DrawnEdges.Count; } }

    public void DrawEdges(DrawingContext context, PointF[] polygon, PelroZoPen pen, object entity, bool add) {
      List<PointF> points=new List<PointF>();

      // Find a polygon vertex that is not touching a corner, so we can
      // start drawing with a known good line
      int polygonStart=PolygonUtilities.FindPolygonVertexAtCorner(polygon, 5);

      // Can't find one? Then draw the whole polygon (everything gets drawn)
      if(polygonStart==-1) {
        context.DrawPolygon(polygon, null, pen);
        return;
      }

      bool first=true;
      int polygonJ;
      for(int polygonI=polygonStart;polygonI!=polygonStart || first;polygonI=polygonJ) {

        first=false;

        // Want to draw this point
        points.Add(polygon[polygonI]);

        // Is there an overlapping edge starting from this point?
        polygonJ=PolygonUtilities.GetNextPoint(polygon, polygonI, 1);
        int skip;

        if(!ContainsEdge(polygon, entity, polygonI, polygonJ, out skip)) continue;

        // Don't draw single points on their own with no edges
        if(points.Count>=2) {
          PointF[] p=points.ToArray();
          context.DrawLines(pen, p);
          if(add) DrawnEdges.Add(new DrawnEdge(p, entity));
        }
        points.Clear();

        // Crossed the edge marker? Then stop here.
        if((polygonI<polygonStart && skip>polygonStart) || (skip<polygonI && skip>=polygonStart)) break;

        // Skip
        polygonJ=skip;
      }

      // Add the first point again to close the edge
      points.Add(polygon[polygonStart]);
      if(points.Count>=2) {
        PointF[] p=points.ToArray();
        context.DrawLines(pen, p);
        if(add) DrawnEdges.Add(new DrawnEdge(p, entity));
      }

    }

    private static bool ArePointsEqual(PointF p1,PointF p2) {
      return Math.Abs(p1.X-p2.X)<0.01 && Math.Abs(p1.Y-p2.Y)<0.01;
    }

    private struct DrawnEdge {
      public System.Drawing.PointF[] Points;
      public object Entity;
      public RectangleF ClippingRegion;

      public DrawnEdge(PointF[] points, object entity) {
        Points=points;
        Entity=entity;
        ClippingRegion=PolygonUtilities.GetPolygonBounds(points);
        ClippingRegion.Inflate(2, 2);
      }
    }

    private bool ContainsEdge(PointF[] polygon, object polygonObject, int polygonI, int polygonJ, out int skipToPoint) {

      // Angle of the polygon edge being followed
      float polygonAngle=PolygonUtilities.GetAngleBetween(polygon[polygonI], polygon[polygonJ]);

      // Direction of travel of vertices in the polygon to follow
      PolygonUtilities.GetNextPoint(polygon, polygonI, -1);

      // Check the edges
      foreach(DrawnEdge edge in DrawnEdges) {

        // Ignore our own lines
        if(edge.Entity==polygonObject) continue;

        // Check rectangle
        RectangleF clip=edge.ClippingRegion;
        if(!clip.Contains(polygon[polygonI])) continue;

        // Check edge
        if(ContainsEdge(edge.Points, edge.Entity, polygon, polygonObject, polygonI, 1, polygonAngle, out skipToPoint)) return true;

      }

      skipToPoint=-1;
      return false;
    }

    private bool ContainsEdge(PointF[] drawnEdge, object edgeObject, PointF[] polygon, object polygonObject, int polygonI, int polygonDirection, float polygonAngle, out int skipToPoint) {

      // Find the point on the edge
      for(int edgeI=0;edgeI<drawnEdge.Length;edgeI++) {
        if(!ArePointsEqual(drawnEdge[edgeI], polygon[polygonI])) continue;

        foreach(int edgeDirection in new int[] { 1, -1 }) {

          // Check angle going forward and backwards to account for drawing direction
          int nextEdgeI=PolygonUtilities.GetNextPoint(drawnEdge, edgeI, edgeDirection);
          if(!BearingUtilities.AreAnglesClose(PolygonUtilities.GetAngleBetween(drawnEdge[edgeI],drawnEdge[nextEdgeI]), polygonAngle, 1)) continue;

          // Try and follow 
          skipToPoint=FollowEdge(drawnEdge, edgeI, edgeDirection, polygon, polygonDirection, polygonI);
          if(skipToPoint!=-1) return true;
        }

        // Only ever one match in a polygon
        break;
      }

      skipToPoint=-1;
      return false;
    }

    private int FollowEdge(PointF[] drawnEdge, int startEdgeI, int edgeDirection, PointF[] polygon, int polygonDirection, int startPolygonI) {

      int skipToPoint=-1;
      int polygonI=startPolygonI;
      float totalDistance=0;

      for(int x=0;x<polygon.Length;x++) {
        int polygonJ=PolygonUtilities.GetNextPoint(polygon, polygonI, polygonDirection);

        // Reached start again?
        if(polygonJ==startPolygonI) break;

        // See the edge go to this point
        bool departsHere;
        int newEdgeI=FollowEdgeToPoint(drawnEdge, startEdgeI, edgeDirection, polygon, polygonJ, polygonDirection, totalDistance, out departsHere);
        if(newEdgeI==-1) {	// No

          // Also no if the angle changed so that the line once it departs
          // still matches a path through the polygon.
          float angle1=PolygonUtilities.GetAngleBetween(polygon[polygonI], polygon[polygonJ]);
          float angle2=PolygonUtilities.GetAngleBetween(polygon[polygonJ], polygon[PolygonUtilities.GetNextPoint(polygon, polygonJ, polygonDirection)]);
          if(!BearingUtilities.AreAnglesClose(angle1, angle2, 5)) break;
        }
        else {

          // End of edge?
          if(departsHere) return polygonJ;

          if(polygonJ!=startPolygonI) skipToPoint=polygonJ;

          // Reached end
          startEdgeI=newEdgeI;
        }

        if(polygonJ==startPolygonI) break;
        polygonI=polygonJ;
      }

      return skipToPoint;
    }

    private static int FollowEdgeToPoint(PointF[] drawnEdge, int startEdgeI, int edgeDirection, PointF[] polygon, int polygonI, int polygonDirection, float polygonDistance, out bool departsHere) {

      departsHere=false;

      bool closed = drawnEdge[0] == drawnEdge[drawnEdge.Length - 1];

      // Angle and distance of the polygon edge being followed,
      // to see if the edge should stop here
      int polygonJ=PolygonUtilities.GetNextPoint(polygon, polygonI, polygonDirection);
      float polygonAngle=PolygonUtilities.GetAngleBetween(polygon[polygonI], polygon[polygonJ]);
      
      // Check edges.
      // Same theory as above to see if the edges change directions
      int edgeI=startEdgeI;

      for(int edgeX=0;edgeX<drawnEdge.Length;edgeX++) {

        // See if reaching the end of the edge
        if ( !closed ) // open
        {
          if ( ( edgeDirection == -1 && edgeI == 0 )
            || ( edgeDirection == 1 && edgeI == drawnEdge.Length - 1 ) ) {

            if ( !ArePointsEqual( drawnEdge[ edgeI ], polygon[ polygonI ] ) )
              break;

            departsHere=true;
            return edgeI;
          }
        }
        

        // Check next edge edge
        int edgeJ=PolygonUtilities.GetNextPointCore(drawnEdge, edgeI, edgeDirection);

        // See if the edge hits this point
        if(ArePointsEqual(drawnEdge[edgeI], polygon[polygonI])) {

          // Check angle and distance to see if the edge should stop here
          if(!BearingUtilities.AreAnglesClose(PolygonUtilities.GetAngleBetween(drawnEdge[edgeI], drawnEdge[edgeJ]), polygonAngle, 1)) departsHere=true;

          return edgeI;
        }

        edgeI=edgeJ;
      }

      return -1;
    }

  }
}
