/*
 * Removes gravity for its Enemy at Start and tints the sprite dark red until the player comes
 * within 5 units and no more than 1 below, then bright red for good.
 */
using UnityEngine;

public class Floater : EnemyBase {

  public bool active;

  void Start() {
    owner.GetComponent<Enemy>().gravity = 0;
  }

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = player.transform.position - owner.transform.position;
    if (!active && toPlayer.magnitude < 5 && toPlayer.y >= -1) active = true;
    if (active) {
      renderer.color = new Color(1, 0, 0);
    }else {
      renderer.color = new Color(0.2f, 0, 0);
    }
  }
}
