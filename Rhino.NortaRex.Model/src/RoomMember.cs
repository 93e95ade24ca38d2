/*
 * One member's entry in a room: room and member ids, nickname, head image, sex and area, a state
 * code and a creation time.
 */
using System;

namespace Rhino.NortaRex.Model
{
    public class RoomMember : BaseEntity
    {
        public int Id { get; set; }

        public int RoomId { get; set; }

        public int MemberId { get; set; }

        public string MemberNickName { get; set; }

        public string MemberHeadImg { get; set; }

        public string Sex { get; set; }

        public string Area { get; set; }

        public int State { get; set; }

        public DateTime Created { get; set; }
    }
}
