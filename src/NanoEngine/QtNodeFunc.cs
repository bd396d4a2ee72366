/*
 * Callback signature taking a Quadtree, a user data pointer, a node, a depth and four ints.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine;

public unsafe delegate void QtNodeFunc(Quadtree qt, void* userData, int node, int depth, int mx, int my, int sx, int sy);
