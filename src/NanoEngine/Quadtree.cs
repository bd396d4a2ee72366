/*
 * Quadtree state: three integer lists, root bounds, element and depth limits, and an unmanaged
 * char buffer with its size.
 */
using System.Runtime.CompilerServices;

namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public class Quadtree{
  
  private IntList nodes;
  private IntList elts;
  private IntList enodes;
  
  private int rootMx;
  private int rootMy;
  private int rootSx;
  private int rootSy;
  
  private int maxElements;
  private int maxDepth;
  unsafe private char* temp;
  private int tempSize;
}
