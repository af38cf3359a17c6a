/*
 * Plain data holder for a storage location row; Code is marked Display(false) while the others
 * carry captions.
 */
namespace DataCollection
{
    public class Repo
    {
        private long id;
        private string code ;
        /// <summary>
        /// Starts as an empty string, whereas code starts null.
        /// </summary>
        private string rep = "";
        private int layerNum;

        [Caption("ID")]
        public long Id { get => id; set => id = value; }
        [Display(false)]
        public string Code { get => code; set => code = value; }
        [Caption("库位")]
        public string Rep { get => rep; set => rep = value; }
        [Caption("层数")]
        public int LayerNum { get => layerNum; set => layerNum = value; }
    }
}
