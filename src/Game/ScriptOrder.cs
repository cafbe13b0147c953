/*
 * Attribute that carries an integer order; INPUT is tagged with -90.
 */
using System;

namespace Game {
  public class ScriptOrder : Attribute {
    public int order;

    public ScriptOrder(int order) {
      this.order = order;
    }
  }

}
