/*
 * Lists three presentation choices: keep as is, use the layer, or use the view.
 */
namespace QuameRio;

enum GlPresentStep { Keep = 0, UseLayer = 1, UseView = 2 }
